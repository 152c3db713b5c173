$ErrorActionPreference = 'Stop'
Expand-Archive -Path (Join-Path $PSScriptRoot 'Bundle.zip') -DestinationPath .
