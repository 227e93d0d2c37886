# Stand-in for Exchange Server's management commands (the admin snap-in and the remote session).
# Exchange is a server and is not rebuilt: these commands answer from, and write back to, an organisation
# kept as JSON in the file named by the environment variable EXCHANGE_STANDIN_ORG
# (servers, storage groups, databases, mailboxes, users, public folders, client access servers, DAGs).
# Only the commands and parameters that MonadTasks and PowerShellWrapper send are defined.
# An identity that the organisation does not hold gives Write-Error, as Exchange does.

function Read-Org
{
    Get-Content -Raw -LiteralPath $env:EXCHANGE_STANDIN_ORG | ConvertFrom-Json
}

function Save-Org($Org)
{
    $Org | ConvertTo-Json -Depth 12 | Set-Content -LiteralPath $env:EXCHANGE_STANDIN_ORG
}

# an object of the list whose Name, Identity, DistinguishedName or Guid is the identity given
function Find-Identity($List, [string]$Identity)
{
    foreach ($item in @($List))
    {
        foreach ($key in 'Name', 'Identity', 'DistinguishedName', 'Guid')
        {
            if ($item.PSObject.Properties[$key] -and [string]$item.$key -eq $Identity)
            {
                return $item
            }
        }
    }
}

function Find-Database($Org, [string]$Identity, [string]$Kind)
{
    $db = Find-Identity $Org.Databases $Identity
    if ($null -eq $db)
    {
        Write-Error -Category ObjectNotFound -Message "The $Kind database ""$Identity"" couldn't be found."
    }
    return $db
}

function Get-MailboxDatabase
{
    param([Parameter(Position = 0)][string]$Identity, [string]$Server, [switch]$Status)
    $org = Read-Org
    $list = @($org.Databases | Where-Object { -not $_.Public })
    if ($Identity)
    {
        $list = @(Find-Database $org $Identity 'mailbox')
    }
    if ($Server)
    {
        $list = @($list | Where-Object { $_.Server -eq $Server })
    }
    $list | Where-Object { $_ } | ForEach-Object { Select-DatabaseStatus $_ $Status }
}

function Get-PublicFolderDatabase
{
    param([Parameter(Position = 0)][string]$Identity, [string]$Server, [switch]$Status)
    $org = Read-Org
    $list = @($org.Databases | Where-Object { $_.Public })
    if ($Identity)
    {
        $list = @(Find-Database $org $Identity 'public folder')
    }
    $list | Where-Object { $_ } | ForEach-Object { Select-DatabaseStatus $_ $Status }
}

# without -Status, Exchange leaves the status properties empty
function Select-DatabaseStatus($Db, $Status)
{
    $out = $Db.PSObject.Copy()
    if (-not $Status)
    {
        foreach ($key in 'Mounted', 'BackupInProgress')
        {
            $out.$key = $null
        }
    }
    $out
}

function Mount-Database
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [switch]$Force, [switch]$Confirm)
    $org = Read-Org
    $db = Find-Database $org $Identity 'mailbox'
    if ($db)
    {
        $db.Mounted = $true
        Save-Org $org
    }
}

function Dismount-Database
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [switch]$Confirm)
    $org = Read-Org
    $db = Find-Database $org $Identity 'mailbox'
    if ($db)
    {
        $db.Mounted = $false
        Save-Org $org
    }
}

Get-ChildItem -Path $PSScriptRoot -Filter *.ps1 | ForEach-Object { . $_.FullName }
