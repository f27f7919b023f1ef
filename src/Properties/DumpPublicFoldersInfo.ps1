# DumpPublicFoldersInfo: lists the public folders of the organization for the EWS scan (Exchange Management Shell).
# Argument 1: file for the folders that can be scanned, one 5-line record each:
#   hex entry id, owner SID, full folder path, mailbox name, store (database) name.
# Argument 2: file for the folders that are skipped, one 4-line record each:
#   full folder path, mailbox name, store name, reason ("No items", "Wrong permissions" or the error).
# Records are separated by an empty line; no field is empty.
param([string]$FoldersFile, [string]$SkippedFoldersFile)

$folders = @()
$skipped = @()

foreach ($folder in Get-PublicFolder -Identity '\' -Recurse -ResultSize Unlimited) {
    $path = $folder.Identity.ToString()
    if ($path -eq '\') { continue }

    $mailboxName = [string]$folder.ContentMailboxName
    $storeName = 'Unknown'
    try {
        $contentMailbox = Get-Mailbox -PublicFolder -Identity $folder.ContentMailboxName
        $mailboxName = $contentMailbox.PrimarySmtpAddress.ToString()
        $storeName = $contentMailbox.Database.Name

        if ((Get-PublicFolderStatistics -Identity $folder.Identity).ItemCount -eq 0) {
            $skipped += ($path, $mailboxName, $storeName, 'No items') -join "`r`n"
            continue
        }

        # The scan opens the folder as its owner: the first user with Owner rights who has a mailbox.
        $owner = Get-PublicFolderClientPermission -Identity $folder.Identity |
            Where-Object { $_.AccessRights -contains 'Owner' -and $_.User.ADRecipient -ne $null } |
            Select-Object -First 1
        if ($owner -eq $null) {
            $skipped += ($path, $mailboxName, $storeName, 'Wrong permissions') -join "`r`n"
            continue
        }

        $ownerSid = (Get-Mailbox -Identity $owner.User.ADRecipient.Identity).Sid.Value
        $folders += ($folder.EntryId, $ownerSid, $path, $mailboxName, $storeName) -join "`r`n"
    }
    catch {
        $reason = ($_.Exception.Message -replace '\s+', ' ').Trim()
        if ($reason -eq '') { $reason = 'Error' }
        if ($mailboxName -eq '') { $mailboxName = 'Unknown' }
        $skipped += ($path, $mailboxName, $storeName, $reason) -join "`r`n"
    }
}

Set-Content -Path $FoldersFile -Value ($folders -join "`r`n`r`n") -Encoding UTF8
Set-Content -Path $SkippedFoldersFile -Value ($skipped -join "`r`n`r`n") -Encoding UTF8
