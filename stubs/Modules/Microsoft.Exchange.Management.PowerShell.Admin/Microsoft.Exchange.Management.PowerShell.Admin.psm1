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
        foreach ($key in 'Name', 'Identity', 'DistinguishedName', 'Guid', 'Alias', 'DisplayName', 'UserPrincipalName', 'SamAccountName', 'MailboxGuid')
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
        $list = @(Find-Database @{ Databases = $list } $Identity 'mailbox')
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
        $list = @(Find-Database @{ Databases = $list } $Identity 'public folder')
    }
    if ($Server)
    {
        $list = @($list | Where-Object { $_.Server -eq $Server })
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

# an object of the list by its identity, or an error as Exchange gives for one it does not hold
function Find-Object($List, [string]$Identity)
{
    $item = Find-Identity $List $Identity
    if ($null -eq $item)
    {
        Write-Error -Category ObjectNotFound -Message "The operation couldn't be performed because object '$Identity' couldn't be found."
    }
    return $item
}

# the whole list, or the object of it the identity names
function Select-Identity($List, [string]$Identity)
{
    if ($Identity)
    {
        Find-Object $List $Identity
    }
    else
    {
        $List
    }
}

# the mailboxes of the list that the identity names and that are in the database named, when each is given
function Select-MailboxIn($Org, $List, [string]$Identity, [string]$Database)
{
    $list = @(Select-Identity $List $Identity)
    if ($Database)
    {
        $db = Find-Database $Org $Database 'mailbox'
        $list = @($list | Where-Object { $db -and $_.Database -eq $db.Identity })
    }
    $list | Where-Object { $_ }
}

# appends to a list of the organisation, created empty when the file has none yet
function Add-OrgItem($Org, [string]$Name, $Item)
{
    if (-not $Org.PSObject.Properties[$Name])
    {
        $Org | Add-Member -NotePropertyName $Name -NotePropertyValue @()
    }
    $Org.$Name = @($Org.$Name) + @([pscustomobject]$Item)
}

# the directory keeps a hash of a password, never the password
function Get-PasswordHash([securestring]$Password)
{
    $plain = [Net.NetworkCredential]::new('', $Password).Password
    [Convert]::ToHexString([Security.Cryptography.SHA256]::HashData([Text.Encoding]::UTF8.GetBytes($plain)))
}

function Test-ServerRole($Server, [string]$Role)
{
    [string]$Server.ServerRole -split ',\s*' -contains $Role
}

function Get-ExchangeServer
{
    param([Parameter(Position = 0)][string]$Identity)
    Select-Identity (Read-Org).Servers $Identity
}

function Get-ClientAccessServer
{
    param([Parameter(Position = 0)][string]$Identity)
    Get-ExchangeServer $Identity | Where-Object { Test-ServerRole $_ 'ClientAccess' } |
        Select-Object Name, Fqdn, AutoDiscoverServiceInternalUri
}

function Get-MailboxServer
{
    param([Parameter(Position = 0)][string]$Identity)
    Get-ExchangeServer $Identity | Where-Object { Test-ServerRole $_ 'Mailbox' } |
        Select-Object Name, Fqdn, DatabaseAvailabilityGroup
}

function Set-AdServerSettings
{
    param([bool]$ViewEntireForest)
    $org = Read-Org
    $org | Add-Member -Force -NotePropertyName AdServerSettings -NotePropertyValue ([pscustomobject]@{ ViewEntireForest = $ViewEntireForest })
    Save-Org $org
}

function Get-StorageGroupCopyStatus
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity)
    $sg = Find-Object (Read-Org).StorageGroups $Identity
    $sg | Where-Object { $_ } | Select-Object @{ n = 'Identity'; e = { $_.Identity } }, @{ n = 'StorageGroupName'; e = { $_.Name } }, SummaryCopyStatus
}

function New-StorageGroup
{
    param([Parameter(Mandatory = $true)][string]$Name, [Parameter(Mandatory = $true)][string]$Server,
        [switch]$Recovery, [string]$LogFolderPath, [string]$SystemFolderPath)
    $org = Read-Org
    $srv = Find-Object $org.Servers $Server
    if (-not $srv)
    {
        return
    }
    $identity = $srv.Name + '\' + $Name
    if (Find-Identity $org.StorageGroups $identity)
    {
        Write-Error -Category ResourceExists -Message "Storage group '$identity' already exists."
        return
    }
    $default = 'C:\Program Files\Microsoft\Exchange Server\Mailbox\' + $Name
    $sg = [ordered]@{ Name = $Name; Identity = $identity; Server = $srv.Name; Recovery = [bool]$Recovery
        LogFolderPath = $(if ($LogFolderPath) { $LogFolderPath } else { $default })
        SystemFolderPath = $(if ($SystemFolderPath) { $SystemFolderPath } else { $default }); SummaryCopyStatus = 'Healthy' }
    Add-OrgItem $org StorageGroups $sg
    Save-Org $org
    [pscustomobject]$sg
}

function Remove-StorageGroup
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [switch]$Confirm)
    $org = Read-Org
    $sg = Find-Object $org.StorageGroups $Identity
    if (-not $sg)
    {
        return
    }
    if (@($org.Databases | Where-Object { $_.StorageGroup -eq $sg.Identity }).Count -gt 0)
    {
        Write-Error -Category InvalidOperation -Message "Storage group '$($sg.Identity)' can't be removed because it still contains databases."
        return
    }
    $org.StorageGroups = @($org.StorageGroups | Where-Object { $_ -ne $sg })
    Save-Org $org
}

# Exchange 2007 creates a database in a storage group, Exchange 2010 on a server
function New-MailboxDatabase
{
    param([Parameter(Mandatory = $true)][string]$Name, [string]$StorageGroup, [string]$Server, [switch]$Recovery,
        [string]$MailboxDatabaseToRecover, [string]$EdbFilePath, [string]$LogFolderPath)
    $org = Read-Org
    if ($StorageGroup)
    {
        $sg = Find-Object $org.StorageGroups $StorageGroup
        if (-not $sg)
        {
            return
        }
        $identity = $sg.Identity + '\' + $Name
        $srv = $sg.Server
        $isRecovery = [bool]$sg.Recovery
        $folder = $sg.SystemFolderPath
        $logs = $sg.LogFolderPath
    }
    else
    {
        $found = Find-Object $org.Servers $Server
        if (-not $found)
        {
            return
        }
        $identity = $Name
        $srv = $found.Name
        $isRecovery = [bool]$Recovery
        $folder = 'C:\Program Files\Microsoft\Exchange Server\V14\Mailbox\' + $Name
        $logs = $(if ($LogFolderPath) { $LogFolderPath } else { $folder })
    }
    if ($MailboxDatabaseToRecover -and -not (Find-Database $org $MailboxDatabaseToRecover 'mailbox'))
    {
        return
    }
    if (Find-Identity $org.Databases $identity)
    {
        Write-Error -Category ResourceExists -Message "Database '$identity' already exists."
        return
    }
    $db = [ordered]@{ Name = $Name; Identity = $identity; StorageGroup = $(if ($sg) { $sg.Identity }); Server = $srv
        Public = $false; Recovery = $isRecovery; Mounted = $false; BackupInProgress = $false
        EdbFilePath = $(if ($EdbFilePath) { $EdbFilePath } else { $folder + '\' + $Name + '.edb' }); LogFolderPath = $logs
        MailboxDatabaseToRecover = $(if ($MailboxDatabaseToRecover) { $MailboxDatabaseToRecover }); LastFullBackup = $null; LastIncrementalBackup = $null }
    Add-OrgItem $org Databases $db
    Save-Org $org
    [pscustomobject]$db
}

function Remove-MailboxDatabase
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [switch]$Confirm)
    $org = Read-Org
    $db = Find-Database $org $Identity 'mailbox'
    if ($db)
    {
        $org.Databases = @($org.Databases | Where-Object { $_ -ne $db })
        Save-Org $org
    }
}

function Select-Mailbox($Mailbox)
{
    $Mailbox | Select-Object @{ n = 'Name'; e = { $_.DisplayName } }, DisplayName, Alias, UserPrincipalName,
        @{ n = 'ExchangeGuid'; e = { $_.MailboxGuid } }, Database, ServerName,
        @{ n = 'RecipientTypeDetails'; e = { if ($_.Public) { 'PublicFolderMailbox' } else { 'UserMailbox' } } }
}

# without -PublicFolder, public folder mailboxes are not listed
function Get-Mailbox
{
    param([Parameter(Position = 0)][string]$Identity, [string]$Database, [string]$RecipientTypeDetails, [switch]$PublicFolder)
    $org = Read-Org
    $list = @(Select-MailboxIn $org @($org.Mailboxes | Where-Object { [bool]$_.Public -eq [bool]$PublicFolder }) $Identity $Database |
        ForEach-Object { Select-Mailbox $_ })
    if ($RecipientTypeDetails)
    {
        $list = @($list | Where-Object { $_.RecipientTypeDetails -eq $RecipientTypeDetails })
    }
    $list
}

# TotalItemSize is printed as Exchange 2007 prints it: <bytes>B
function Get-MailboxStatistics
{
    param([Parameter(Position = 0)][string]$Identity, [string]$Database, [string]$Server)
    $org = Read-Org
    $list = @(Select-MailboxIn $org $org.Mailboxes $Identity $Database)
    if ($Server)
    {
        $list = @($list | Where-Object { $_.ServerName -eq $Server })
    }
    $list | Where-Object { $_ } | Select-Object DisplayName, MailboxGuid, @{ n = 'TotalItemSize'; e = { [string]$_.TotalItemSize + 'B' } },
        Database, ServerName, LastLogonTime
}

function Get-PublicFolder
{
    param([Parameter(Position = 0)][string]$Identity)
    Select-Identity (Read-Org).PublicFolders $Identity
}

function Get-User
{
    param([Parameter(Position = 0)][string]$Identity)
    Select-Identity (Read-Org).Users $Identity
}

# a logon to the mailbox; the first one creates the mailbox in the store
function Test-MAPIConnectivity
{
    param([Parameter(Position = 0)][string]$Identity)
    $org = Read-Org
    $mailbox = Find-Object $org.Mailboxes $Identity
    if (-not $mailbox)
    {
        return
    }
    $db = Find-Identity $org.Databases $mailbox.Database
    $result = $(if ($db.Mounted) { 'Success' } else { '*FAILURE*' })
    if ($db.Mounted)
    {
        $mailbox | Add-Member -Force -NotePropertyName LastLogonTime -NotePropertyValue (Get-Date).ToString('s')
        Save-Org $org
    }
    [pscustomobject]@{ MailboxServer = $mailbox.ServerName; Database = $mailbox.Database; Mailbox = $mailbox.DisplayName; Result = $result }
}

function Add-Mailbox($Org, $User, $Db, [string]$Alias)
{
    $mailbox = [ordered]@{ DisplayName = $User.DisplayName; Alias = $Alias; UserPrincipalName = $User.UserPrincipalName
        MailboxGuid = [guid]::NewGuid().ToString(); Database = $Db.Identity; ServerName = $Db.Server; TotalItemSize = 0; Public = $false }
    Add-OrgItem $Org Mailboxes $mailbox
    $User.RecipientType = 'UserMailbox'
    $User.WindowsEmailAddress = $User.UserPrincipalName
    [pscustomobject]$mailbox
}

function Test-NewUser($Org, [string]$Name, [string]$UserPrincipalName)
{
    foreach ($identity in $Name, $UserPrincipalName)
    {
        if (Find-Identity $Org.Users $identity)
        {
            Write-Error -Category ResourceExists -Message "The user '$identity' already exists."
            return $false
        }
    }
    return $true
}

function New-Mailbox
{
    param([Parameter(Mandatory = $true)][string]$Name, [Parameter(Mandatory = $true)][string]$UserPrincipalName,
        [string]$OrganizationalUnit, [Parameter(Mandatory = $true)][string]$Database, [Parameter(Mandatory = $true)][securestring]$Password,
        [string]$Alias, [string]$DisplayName, [string]$LastName, [string]$FirstName, [string]$Initials,
        [bool]$ResetPasswordOnNextLogon, [string]$SamAccountName)
    $org = Read-Org
    $db = Find-Database $org $Database 'mailbox'
    if (-not $db -or -not (Test-NewUser $org $Name $UserPrincipalName))
    {
        return
    }
    if (-not $SamAccountName)
    {
        $SamAccountName = $UserPrincipalName.Split('@')[0]
    }
    $user = [pscustomobject][ordered]@{ Name = $Name; SamAccountName = $SamAccountName; UserPrincipalName = $UserPrincipalName
        WindowsEmailAddress = $null; RecipientType = 'User'; DisplayName = $(if ($DisplayName) { $DisplayName } else { $Name })
        FirstName = $FirstName; Initials = $Initials; LastName = $LastName; OrganizationalUnit = $OrganizationalUnit
        PasswordHash = Get-PasswordHash $Password; ResetPasswordOnNextLogon = $ResetPasswordOnNextLogon }
    Add-OrgItem $org Users $user
    $mailbox = Add-Mailbox $org $org.Users[-1] $db $(if ($Alias) { $Alias } else { $SamAccountName })
    Save-Org $org
    $mailbox
}

function New-MailUser
{
    param([Parameter(Mandatory = $true)][string]$Name, [Parameter(Mandatory = $true)][string]$ExternalEmailAddress,
        [Parameter(Mandatory = $true)][string]$UserPrincipalName, [string]$OrganizationalUnit,
        [Parameter(Mandatory = $true)][securestring]$Password, [string]$Alias, [string]$DisplayName)
    $org = Read-Org
    if (-not (Test-NewUser $org $Name $UserPrincipalName))
    {
        return
    }
    $user = [ordered]@{ Name = $Name; SamAccountName = $(if ($Alias) { $Alias } else { $UserPrincipalName.Split('@')[0] })
        UserPrincipalName = $UserPrincipalName; WindowsEmailAddress = $ExternalEmailAddress; RecipientType = 'MailUser'
        DisplayName = $(if ($DisplayName) { $DisplayName } else { $Name }); ExternalEmailAddress = $ExternalEmailAddress
        OrganizationalUnit = $OrganizationalUnit; PasswordHash = Get-PasswordHash $Password }
    Add-OrgItem $org Users $user
    Save-Org $org
    [pscustomobject]$user
}

function Disable-MailUser
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [switch]$Confirm)
    $org = Read-Org
    $user = Find-Object $org.Users $Identity
    if (-not $user)
    {
        return
    }
    if ($user.RecipientType -ne 'MailUser')
    {
        Write-Error -Category InvalidArgument -Message "'$Identity' isn't a mail user."
        return
    }
    $user.RecipientType = 'User'
    $user.WindowsEmailAddress = $null
    $user.ExternalEmailAddress = $null
    Save-Org $org
}

function Enable-Mailbox
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [Parameter(Mandatory = $true)][string]$Database, [string]$Alias)
    $org = Read-Org
    $user = Find-Object $org.Users $Identity
    $db = Find-Database $org $Database 'mailbox'
    if (-not $user -or -not $db)
    {
        return
    }
    if ($user.RecipientType -ne 'User')
    {
        Write-Error -Category InvalidArgument -Message "'$Identity' is already a $($user.RecipientType) and can't be mailbox-enabled."
        return
    }
    if (-not $user.PSObject.Properties['DisplayName'])
    {
        $user | Add-Member -NotePropertyName DisplayName -NotePropertyValue $user.Name
    }
    $mailbox = Add-Mailbox $org $user $db $(if ($Alias) { $Alias } else { $user.SamAccountName })
    Save-Org $org
    $mailbox
}

# restores a mailbox's content from a recovery database: reports progress, then records the request it ran
function Restore-Mailbox
{
    param([Parameter(Position = 0, Mandatory = $true)][string]$Identity, [Parameter(Mandatory = $true)][string]$RSGDatabase,
        [string]$RSGMailbox, [string[]]$IncludeFolders, [string[]]$ExcludeFolders, [datetime]$StartDate, [datetime]$EndDate,
        [string[]]$SubjectKeywords, [string[]]$ContentKeywords, [string[]]$AttachmentFilenames, [string[]]$AllContentKeywords,
        [cultureinfo]$Locale, [string]$GlobalCatalog, [string]$TargetFolder, [string]$ReportFile, [int]$BadItemLimit,
        [int]$MaxThreads, [switch]$ValidateOnly, [switch]$Confirm)
    $org = Read-Org
    $mailbox = Find-Object $org.Mailboxes $Identity
    $db = Find-Database $org $RSGDatabase 'mailbox'
    if (-not $mailbox -or -not $db)
    {
        return
    }
    if (-not $db.Recovery)
    {
        Write-Error -Category InvalidArgument -Message "Database '$RSGDatabase' isn't a recovery database."
        return
    }
    foreach ($percent in 25, 50, 75, 100)
    {
        Start-Sleep -Milliseconds 150
        Write-Progress -Activity "Restoring mailbox $($mailbox.DisplayName)" -Status 'Restoring' -PercentComplete $percent
    }
    $request = [ordered]@{}
    foreach ($key in $PSBoundParameters.Keys | Where-Object { $_ -ne 'Confirm' })
    {
        $value = $PSBoundParameters[$key]
        if ($value -is [switch])
        {
            $value = $value.IsPresent
        }
        if ($value -is [cultureinfo])
        {
            $value = $value.Name
        }
        $request[$key] = $value
    }
    Add-OrgItem $org RestoreRequests $request
    Save-Org $org
}

Get-ChildItem -Path $PSScriptRoot -Filter *.ps1 | ForEach-Object { . $_.FullName }
