#!/usr/bin/env bash
# Starts Selsania Flux on this machine: builds the assemblies into web/bin, sets up the database (setup-db.sh),
# starts the SQL Server stand-in (127.0.0.1:14330), an SMTP stand-in on 127.0.0.1:25 that records mail in
# /tmp/flux-mail (python3-aiosmtpd), fastcgi-mono-server4 for web/ and nginx on 127.0.0.1:${PORT:-8080}
# (which also serves stubs/flux_client at /flux_client/1.0.0/). Ctrl+C stops them all.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
port=${PORT:-8080}
run=$(mktemp -d /tmp/flux-run.XXXX)
dotnet build 002_ExampleWorkflow/Example.Workflow.csproj -c Release -nologo -v q -o "$run/build"
mkdir -p web/bin && cp "$run"/build/Selsania.Flux.Core.dll "$run"/build/Example.Workflow.dll web/bin/
./setup-db.sh
dotnet build stubs/SqlServer -c Release -nologo -v q
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; nginx -c "$run/nginx.conf" -s stop 2>/dev/null; exit 0' INT TERM EXIT
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll 14330 & pids+=($!)
mkdir -p /tmp/flux-mail/cur /tmp/flux-mail/new /tmp/flux-mail/tmp
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox /tmp/flux-mail & pids+=($!)
fastcgi-mono-server4 /applications=/:"$root/web" /socket=tcp:127.0.0.1:9000 /printlog=false & pids+=($!)
cat > "$run/nginx.conf" <<CONF
daemon off; pid $run/nginx.pid; error_log $run/nginx.err;
events {}
http {
	include /etc/nginx/mime.types; access_log off;
	server {
		listen 127.0.0.1:$port; root $root/web;
		location /flux_client/1.0.0/ { alias $root/stubs/flux_client/1.0.0/; }
		location / {
			include /etc/nginx/fastcgi_params; fastcgi_pass 127.0.0.1:9000;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; fastcgi_param PATH_INFO "";
		}
	}
}
CONF
nginx -c "$run/nginx.conf" & pids+=($!)
echo "Selsania Flux: http://127.0.0.1:$port/login.aspx (mail received goes to /tmp/flux-mail)"
wait
