#!/usr/bin/env bash
# Runs a command with the stand-ins of stubs/ up, then stops them:
#   bash stubs/with-standins.sh COMMAND [ARGS...]
# - StandIns (the robot services over HTTPS on 127.0.0.1:443, the USB hub on 7001 and 7002),
#   with a CA made for the run and trusted in Mono's user store under the run's HOME, and the
#   robot host names mapped to 127.0.0.1 in a private hosts file.
# - a serial device that echoes what it receives, on a pseudo-terminal linked as /dev/ttyUSB<N>
#   (SERIAL_PORT), and stubs/serial/ptyioctl.c preloaded into the command so that Mono's SerialPort
#   can open it.
# The command runs with HOME, MONO_REGISTRY_PATH and TMPDIR in a folder of the run's own, and
# STANDINS_LOG (what the stand-ins delivered) and STANDINS_SETTINGS set. It needs root: it works
# in a mount namespace of its own, so the machine's own files stay as they were.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
if [ -z "${STANDINS_NAMESPACE:-}" ]; then
  exec env STANDINS_NAMESPACE=1 unshare --mount --propagation private bash "$0" "$@"
fi

run=$(mktemp -d)
pids=()
stop() {
  [ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null || true
  wait || true
  [ -z "${serial:-}" ] || rm -f "$serial"
  rm -rf "$run"
}
trap stop EXIT
mkdir -p "$run/home" "$run/registry" "$run/tmp" "$run/log"
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
dotnet build "$stubs/StandIns" -c Release -o "$run/standins" -v q -nologo >/dev/null
export HOME="$run/home" MONO_REGISTRY_PATH="$run/registry" TMPDIR="$run/tmp" XDG_CONFIG_HOME="$run/home/.config"

hosts=(oapi.dingtalk.com qyapi.weixin.qq.com open.feishu.cn)
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=Stand-in CA" \
  -keyout "$run/ca.key" -out "$run/ca.crt" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=${hosts[0]}" -keyout "$run/server.key" -out "$run/server.csr" 2>/dev/null
printf 'subjectAltName=%s\n' "$(printf 'DNS:%s,' "${hosts[@]}" | sed 's/,$//')" > "$run/san.ext"
openssl x509 -req -in "$run/server.csr" -CA "$run/ca.crt" -CAkey "$run/ca.key" -CAcreateserial -days 2 \
  -extfile "$run/san.ext" -out "$run/server.crt" 2>/dev/null
cert-sync --quiet --user "$run/ca.crt"

{ cat /etc/hosts; echo "127.0.0.1 ${hosts[*]}"; } > "$run/hosts"
mount --bind "$run/hosts" /etc/hosts

dotnet "$run/standins/StandIns.dll" --settings "$stubs/StandIns/standins.json" --log "$run/log" \
  --cert "$run/server.crt" --key "$run/server.key" &
pids+=($!)

# Waits until something listens on each port given.
wait_for() {
  for port in "$@"; do
    for _ in $(seq 100); do
      (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && continue 2
      sleep 0.2
    done
    echo "with-standins: nothing listens on port $port" >&2
    exit 1
  done
}
wait_for 443 7001 7002
for host in "${hosts[@]}"; do
  [ "$(getent hosts "$host" | awk '{print $1}')" = 127.0.0.1 ] || { echo "with-standins: $host does not map to 127.0.0.1" >&2; exit 1; }
done

gcc -shared -fPIC -o "$run/ptyioctl.so" "$stubs/serial/ptyioctl.c" -ldl
n=50
while [ -e "/dev/ttyUSB$n" ] || [ -L "/dev/ttyUSB$n" ]; do n=$((n + 1)); done
serial=/dev/ttyUSB$n
socat "PTY,link=$serial,rawer" PIPE &
pids+=($!)
for _ in $(seq 50); do [ -e "$serial" ] && break; sleep 0.1; done

export SERIAL_PORT="$serial" STANDINS_LOG="$run/log" STANDINS_SETTINGS="$stubs/StandIns/standins.json"
status=0
LD_PRELOAD="$run/ptyioctl.so${LD_PRELOAD:+:$LD_PRELOAD}" "$@" || status=$?
exit $status
