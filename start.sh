#!/usr/bin/env bash
# Builds the program and runs it on this machine against the stand-ins in stubs/.
#   bash start.sh        one example run of Automation.exe, then prints its log
#   bash start.sh test   the xunit tests
# It installs what is missing, installs the ICA client stand-in, starts Xvfb and chromedriver
# (port 9515) and stops what it started when it ends.
set -eu
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/.run
MODE=${1:-start}

if ! command -v mono >/dev/null || ! command -v csharp >/dev/null || ! command -v chromium >/dev/null \
    || ! command -v chromedriver >/dev/null || ! command -v Xvfb >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel chromium chromium-driver xvfb
fi

if [ "$MODE" = test ]; then
    dotnet build "$ROOT/tests/Automation.Tests.csproj"
else
    dotnet build "$ROOT/002_Automation/Automation.csproj"
fi
ICA_CLIENT_FOLDER=$ROOT/stubs/WFICALib/bin/Debug/net48 csharp "$ROOT/stubs/ica-client/install.cs"

# Chrome is started by chromedriver with chromedriver's HOME, and downloads where its
# user-dirs.dirs says; the program looks for them in %USERPROFILE%\downloads.
export USERPROFILE=$RUN/profile
mkdir -p "$USERPROFILE/downloads" "$USERPROFILE/.config" "$RUN/driver" "$RUN/logs"
echo 'XDG_DOWNLOAD_DIR="$HOME/downloads"' > "$USERPROFILE/.config/user-dirs.dirs"
# The program only checks that ChromeDriver.exe lies in -DriverPath.
ln -sf "$(command -v chromedriver)" "$RUN/driver/ChromeDriver.exe"
export MONO_IOMAP=all

export DISPLAY=:${XVFB_DISPLAY:-99}
Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp >"$RUN/xvfb.log" 2>&1 &
XVFB_PID=$!
# A run ends by killing every ChromeDriver process, so the driver is started again when it ends.
(while :; do HOME=$USERPROFILE chromedriver --port=9515 >>"$RUN/chromedriver.log" 2>&1 || true; sleep 0.2; done) 2>/dev/null &
DRIVER_LOOP_PID=$!
stop() {
    kill "$DRIVER_LOOP_PID" 2>/dev/null || true
    pkill -f "chromedriver --port=9515" 2>/dev/null || true
    kill "$XVFB_PID" 2>/dev/null || true
}
trap stop EXIT
for _ in $(seq 1 50); do
    (exec 3<>/dev/tcp/127.0.0.1/9515) 2>/dev/null && break
    sleep 0.2
done

if [ "$MODE" = test ]; then
    dotnet test --no-build "$ROOT/tests/Automation.Tests.csproj"
    exit
fi

# An example password, protected with DPAPI for this user as the monitoring system passes it.
PASSWORD=$(csharp -r:System.Security -e 'print(Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes("Example#Passw0rd"), null, System.Security.Cryptography.DataProtectionScope.CurrentUser)));')
rm -f "$RUN/logs/run.log"
mono "$ROOT/002_Automation/bin/Debug/net48/Automation.exe" -LogFilePath "$RUN/logs" -LogFileName run.log \
    -SiteURL "file://$ROOT/stubs/portal/index.html" -DriverPath "$RUN/driver" -Browser chrome \
    -UserName jdoe -Password "$PASSWORD" -Domain corp -ResourceName Notepad -TabName APPS \
    -TimeToWaitForApp 10 -TimeToWaitForLogoff 5 -TimeToWaitForPage 15 -TimeToWaitForOthers 5 -UseICA 1
cat "$RUN/logs/run.log"
