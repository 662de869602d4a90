# Stand-in for the Windows Appx module, for the cmdlets that RemoveAPP calls. The packages are
# folders under APPX_STORE: installed/<PackageFullName> and provisioned/<PackageFullName>; a
# package's Name is its full name up to the first "_".

function Get-AppxPackage {
    param([Parameter(Position = 0)] [string] $Name = '*', [switch] $AllUsers)
    foreach ($folder in [System.IO.Directory]::GetDirectories((Join-Path $env:APPX_STORE 'installed'))) {
        $fullName = [System.IO.Path]::GetFileName($folder)
        $packageName = $fullName.Split('_')[0]
        if ($packageName -like $Name) {
            [pscustomobject]@{ Name = $packageName; PackageFullName = $fullName; InstallLocation = $folder }
        }
    }
}

function Remove-AppxPackage {
    param([Parameter(Mandatory, Position = 0, ValueFromPipelineByPropertyName)] [Alias('Package')] [string] $PackageFullName)
    process {
        [System.IO.Directory]::Delete((Join-Path $env:APPX_STORE 'installed' $PackageFullName), $true)
    }
}

function Get-AppxProvisionedPackage {
    param([switch] $Online)
    foreach ($folder in [System.IO.Directory]::GetDirectories((Join-Path $env:APPX_STORE 'provisioned'))) {
        $fullName = [System.IO.Path]::GetFileName($folder)
        [pscustomobject]@{ DisplayName = $fullName.Split('_')[0]; PackageName = $fullName }
    }
}

function Remove-AppxProvisionedPackage {
    param([switch] $Online, [Parameter(Mandatory, ValueFromPipelineByPropertyName)] [string] $PackageName)
    process {
        [System.IO.Directory]::Delete((Join-Path $env:APPX_STORE 'provisioned' $PackageName), $true)
    }
}
