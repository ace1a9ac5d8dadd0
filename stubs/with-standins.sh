#!/usr/bin/env bash
# Runs a command with the stand-ins of stubs/ up, then stops them:
#   bash stubs/with-standins.sh COMMAND [ARGS...]
# - StandIns (the robot services over HTTPS on 127.0.0.1:443, the USB hub on 7001 and 7002),
#   with a CA made for the run and trusted in Mono's user store under the run's HOME, and the
#   robot host names mapped to 127.0.0.1 in a private hosts file.
# - a serial device that echoes what it receives, on a pseudo-terminal linked as /dev/ttyUSB<N>
#   (SERIAL_PORT), and stubs/serial/ptyioctl.c preloaded into the command so that Mono's SerialPort
#   can open it.
# - real servers on loopback: Debian's pyftpdlib (FTP_PORT, FTP_USER, FTP_PASSWORD, serving
#   FTP_ROOT) and OpenSSH's sshd (SFTP_PORT, SFTP_USER, SFTP_PASSWORD, home SFTP_ROOT), with a
#   config, host key (its fingerprint in SFTP_HOSTKEY) and user of the run's own; the user exists
#   only in the namespace.
# The command runs with HOME, MONO_REGISTRY_PATH and TMPDIR in a folder of the run's own, and
# STANDINS_LOG (what the stand-ins delivered) and STANDINS_SETTINGS set. It needs root: it works
# in a mount namespace of its own, so the machine's own files stay as they were.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
if [ -z "${STANDINS_NAMESPACE:-}" ]; then
  sudo=""
  [ "$(id -u)" -eq 0 ] || sudo="sudo -E"
  exec $sudo env PATH="$PATH" STANDINS_NAMESPACE=1 unshare --mount --propagation private bash "$0" "$@"
fi

run=$(mktemp -d)
pids=()
stop() {
  [ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null || true
  wait || true
  [ -z "${serial:-}" ] || rm -f "$serial"
  [ -z "${made_sshd_dir:-}" ] || rmdir /run/sshd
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

free_port() {
  /usr/bin/python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'
}

export FTP_PORT=$(free_port) FTP_USER=rpaftp FTP_PASSWORD=$(openssl rand -hex 12) FTP_ROOT="$run/ftp"
mkdir -p "$FTP_ROOT"
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$FTP_PORT" -w -d "$FTP_ROOT" -u "$FTP_USER" -P "$FTP_PASSWORD" \
  >"$run/ftp.log" 2>&1 &
pids+=($!)

export SFTP_PORT=$(free_port) SFTP_USER=rpasftp SFTP_PASSWORD=$(openssl rand -hex 12) SFTP_ROOT="$run/sftp"
uid=64100
while getent passwd "$uid" >/dev/null; do uid=$((uid + 1)); done
chmod 755 "$run"
mkdir -p "$SFTP_ROOT"
chown "$uid" "$SFTP_ROOT"
cp /etc/passwd "$run/passwd"
cp /etc/shadow "$run/shadow"
echo "$SFTP_USER:x:$uid:65534::$SFTP_ROOT:/bin/sh" >> "$run/passwd"
echo "$SFTP_USER:$(openssl passwd -6 "$SFTP_PASSWORD"):19000:0:99999:7:::" >> "$run/shadow"
mount --bind "$run/passwd" /etc/passwd
mount --bind "$run/shadow" /etc/shadow
ssh-keygen -q -t ed25519 -N '' -f "$run/ssh_host_key"
export SFTP_HOSTKEY=$(ssh-keygen -lf "$run/ssh_host_key.pub" | awk '{print $2}')
cat > "$run/sshd_config" <<CONFIG
ListenAddress 127.0.0.1
Port $SFTP_PORT
HostKey $run/ssh_host_key
PidFile $run/sshd.pid
AllowUsers $SFTP_USER
PasswordAuthentication no
KbdInteractiveAuthentication yes
UsePAM yes
Subsystem sftp internal-sftp
CONFIG
[ -d /run/sshd ] || { mkdir -p /run/sshd && made_sshd_dir=1; }
/usr/sbin/sshd -D -e -f "$run/sshd_config" 2>"$run/sshd.log" &
pids+=($!)
wait_for "$FTP_PORT" "$SFTP_PORT"

export SERIAL_PORT="$serial" STANDINS_LOG="$run/log" STANDINS_SETTINGS="$stubs/StandIns/standins.json"
status=0
LD_PRELOAD="$run/ptyioctl.so${LD_PRELOAD:+:$LD_PRELOAD}" "$@" || status=$?
exit $status
