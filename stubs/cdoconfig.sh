#!/usr/bin/env bash
# Start script: runs the CDO Configuration tool on Linux, with the stand-ins of stubs/ in place of
# what Windows, CDO and Active Directory provide.
#   bash stubs/cdoconfig.sh        builds what changed, then starts the program
#   bash stubs/cdoconfig.sh test   builds, then runs the tests the same way, with all state in a
#                                  folder of their own
# It installs the regsvr32 stand-in at /regsvr32.exe and registers CDO (the MAPI stand-in) with
# it, creates HKLM\SOFTWARE\Microsoft\Ole when missing, then, in a private network namespace where
# this machine's name stands for 127.0.0.1 alone, and a private mount namespace where /etc/hosts
# also holds the directory's machines (stubs/directory/hosts), starts slapd with the directory's
# seed (and Xvfb when there is no display) and runs the program from build/. It stops what it
# started when the program ends.
# Settings (environment): LSA_SECRETS_DIR, the LSA secrets' folder (default /var/lib/lsa-secrets);
# LOGON_ACCOUNTS, the sign-in stand-in's accounts (default stubs/directory/accounts);
# CDO_MAIL_DROP, the folder into which the test e-mail is sent (default /var/spool/cdo-maildrop);
# MONO_REGISTRY_PATH, Mono's registry (default /etc/mono/registry).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
build=$root/build

if [ -z "${CDOCONFIG_INSIDE:-}" ]; then
	if [ "${1:-}" = test ]; then
		dotnet build "$root/tests/CDOConfig.Tests.csproj" -nologo -v quiet
	else
		dotnet build "$root/src/CDOConfig.csproj" -nologo -v quiet
	fi
	CDOCONFIG_INSIDE=1 exec unshare --net --mount bash "$0" "$@"
fi

ip link set lo up
data=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait 2>/dev/null; umount /etc/hosts; rm -rf "$data"' EXIT
# /etc/hosts may lack its last newline: echo gives one, so that the first line appended stays whole.
{ cat /etc/hosts; echo; cat "$root/stubs/directory/hosts"; } > "$data/hosts"
mount --bind "$data/hosts" /etc/hosts
if [ "${1:-}" = test ]; then
	export MONO_REGISTRY_PATH=$data/registry LSA_SECRETS_DIR=$data/secrets CDO_MAIL_DROP=$data/maildrop
fi
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1
export LOGON_ACCOUNTS=${LOGON_ACCOUNTS:-$root/stubs/directory/accounts}
export CDO_MAIL_DROP=${CDO_MAIL_DROP:-/var/spool/cdo-maildrop}

install -m 755 "$build/regsvr32.exe" /regsvr32.exe
mono /regsvr32.exe /s "$build/MAPI.dll"
mkdir -p "${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/ole"

mkdir "$data/ldap"
sed -e "s#@STUBS@#$root/stubs#g" -e "s#@DATA@#$data/ldap#g" "$root/stubs/directory/slapd.conf" > "$data/slapd.conf"
slapadd -q -f "$data/slapd.conf" -l "$root/stubs/directory/seed.ldif"
slapd -f "$data/slapd.conf" -h ldap://127.0.0.1/
pids+=("$(cat "$data/ldap/slapd.pid")")

if [ -z "${DISPLAY:-}" ]; then
	Xvfb -displayfd 3 -nolisten tcp -screen 0 1024x768x24 3>"$data/display" 2>/dev/null &
	pids+=($!)
	until [ -s "$data/display" ]; do sleep 0.1; done
	export DISPLAY=:$(cat "$data/display")
fi

if [ "${1:-}" = test ]; then
	cd "$root"
	dotnet test tests/CDOConfig.Tests.csproj --no-build -nologo "${@:2}"
else
	cd "$build"
	mono CDOConfig.exe
fi
