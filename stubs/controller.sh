#!/usr/bin/env bash
# Stand-in for the laser machine's controller (a Linux box reached as user galtero): real
# Debian servers on 127.0.0.1, OpenSSH's sshd for SFTP on port 22 and pyftpdlib for FTP on
# port 21, with the controller's folders under /home/galtero. Test password: galtero123.
set -e
PASSWORD=galtero123

listening() { (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if [ ! -x /usr/sbin/sshd ] || ! /usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q openssh-server python3-pyftpdlib
fi

id galtero >/dev/null 2>&1 || useradd -m -s /bin/bash galtero
echo "galtero:$PASSWORD" | chpasswd
mkdir -p /home/galtero/SolsaRex/nc_files /home/galtero/LaserAhead/nc_files /home/galtero/InstallFolder
chown -R galtero:galtero /home/galtero

if ! listening 22; then
  ssh-keygen -A
  mkdir -p /run/sshd
  /usr/sbin/sshd -o ListenAddress=127.0.0.1 -o PasswordAuthentication=yes
fi
if ! listening 21; then
  # umask 000: files the FTP server writes stay writable for the SFTP user.
  (umask 000; nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -w -d / -u galtero -P "$PASSWORD" \
    > /tmp/controller-ftp.log 2>&1 &)
fi

for i in $(seq 1 50); do
  listening 22 && listening 21 && exit 0
  sleep 0.2
done
echo "controller stand-in did not start" >&2
exit 1
