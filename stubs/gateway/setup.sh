#!/usr/bin/env bash
# Stand-in for the gateway beside the controller: an SSH host on 127.0.0.1 whose user has adb (with
# the Android panel behind it), the VirtualHere scripts, the USB ethernet script and the logs that
# the services use. Run as root; running it again does no harm.
#   GATEWAY_USER (gateway), GATEWAY_PASSWORD (gateway), GATEWAY_PORT (2222)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
user=${GATEWAY_USER:-gateway}
password=${GATEWAY_PASSWORD:-gateway}
port=${GATEWAY_PORT:-2222}

if [ ! -x /usr/sbin/sshd ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server >/dev/null
fi

id "$user" >/dev/null 2>&1 || useradd -m -s /bin/bash "$user"
echo "$user:$password" | chpasswd
usermod -aG adm "$user"
home=$(getent passwd "$user" | cut -d: -f6)

cp -a --remove-destination "$here/home/." "$home/"
mkdir -p "$home/panel/sdcard" "$home/.ssh"
echo "PATH=$home/bin:/usr/local/bin:/usr/bin:/bin" > "$home/.ssh/environment"
chown -R "$user:$user" "$home"

for log in /var/log/syslog /var/log/auth.log; do
  if [ ! -e "$log" ]; then
    echo "$(date '+%b %d %T') gateway stand-in: $(basename "$log")" > "$log"
    chown root:adm "$log"
    chmod 640 "$log"
  fi
done

config=/etc/ssh/sshd_gateway_config
cat > "$config" <<CONFIG
Port $port
ListenAddress 127.0.0.1
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
PermitUserEnvironment yes
AllowUsers $user
Subsystem sftp internal-sftp
PidFile /run/sshd-gateway.pid
CONFIG
mkdir -p /run/sshd
ssh-keygen -A >/dev/null
if ! { [ -f /run/sshd-gateway.pid ] && kill -0 "$(cat /run/sshd-gateway.pid)" 2>/dev/null; }; then
  /usr/sbin/sshd -f "$config"
fi
echo "gateway stand-in: ssh $user@127.0.0.1 -p $port"
