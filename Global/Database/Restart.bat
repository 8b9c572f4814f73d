REM The restart script that the first run copies, as the installer would, into %AppData%\SetTags and %AppData%\CaptionPro; CloseAndRestart rewrites it with the program folder before it runs it.
taskkill /F /im SetTags.exe
start "" "SetTags.exe"
