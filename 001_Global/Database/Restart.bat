taskkill /F /im SetTags.exe
start "" "SetTags.exe"
