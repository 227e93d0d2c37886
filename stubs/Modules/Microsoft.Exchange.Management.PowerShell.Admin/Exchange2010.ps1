# Stand-in for the Exchange 2010 commands that PowerShellWrapper sends besides those of the module
# (database copies, database settings, mailbox restore requests), over the same JSON organisation.
# A database's passive copies are listed in its Copies ({ Server, Status }); its active copy is on its Server.

function Get-MailboxDatabaseCopyStatus
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity)
    $org = Read-Org
    $name = $Identity
    $server = $null
    if (-not (Find-Identity $org.Databases $Identity) -and $Identity.Contains('\'))
    {
        $name = $Identity.Substring(0, $Identity.LastIndexOf('\'))
        $server = $Identity.Substring($Identity.LastIndexOf('\') + 1)
    }
    $db = Find-Database $org $name 'mailbox'
    if (-not $db)
    {
        return
    }
    $copies = @([pscustomobject]@{ Server = $db.Server; Status = $(if ($db.Mounted) { 'Mounted' } else { 'Dismounted' }) })
    if ($db.PSObject.Properties['Copies'])
    {
        $copies += @($db.Copies)
    }
    $copies = @($copies | Where-Object { -not $server -or $_.Server -eq $server })
    if ($copies.Count -eq 0)
    {
        Write-Error -Category ObjectNotFound -Message "The database copy ""$Identity"" couldn't be found."
    }
    $copies | ForEach-Object { [pscustomobject]@{ Name = $db.Name + '\' + $_.Server; DatabaseName = $db.Name; MailboxServer = $_.Server; Status = $_.Status } }
}

function Set-MailboxDatabase
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [bool]$AllowFileRestore)
    $org = Read-Org
    $db = Find-Database $org $Identity 'mailbox'
    if ($db)
    {
        $db | Add-Member -Force -NotePropertyName AllowFileRestore -NotePropertyValue $AllowFileRestore
        Save-Org $org
    }
}

# records the request; the store then copies the mailbox's content from the source database into the target mailbox
function New-MailboxRestoreRequest
{
    param([Parameter(Mandatory = $true)][string]$SourceDatabase, [Parameter(Mandatory = $true)][string]$SourceStoreMailbox,
        [Parameter(Mandatory = $true)][string]$TargetMailbox, [string]$Name, [switch]$AllowLegacyDNMismatch, [int]$BadItemLimit)
    $org = Read-Org
    $db = Find-Database $org $SourceDatabase 'mailbox'
    $target = Find-Object $org.Mailboxes $TargetMailbox
    if (-not $db -or -not $target)
    {
        return
    }
    $request = [ordered]@{ Name = $(if ($Name) { $Name } else { 'MailboxRestore' }); SourceDatabase = $db.Identity
        SourceStoreMailbox = $SourceStoreMailbox; TargetMailbox = $target.MailboxGuid; AllowLegacyDNMismatch = [bool]$AllowLegacyDNMismatch; Status = 'Queued' }
    Add-OrgItem $org MailboxRestoreRequests $request
    Save-Org $org
    [pscustomobject]$request
}
