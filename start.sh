#!/usr/bin/env bash
# Starts ZenvaVex on this machine under Mono. Its config file (LocalConfig) points at the local
# MariaDB through the settings ZENVAVEX_DB_HOST, _PORT, _USER, _PASSWORD and ZENVAVEX_DB_NAME; it is
# written once to ZENVAVEX_CONFIG (default ~/.zenvavex/config.xml) and then kept as the program saves it.
# Without a display the program runs inside xvfb-run. Arguments go to the program (e.g. /newActivity).
set -euo pipefail
cd "$(dirname "$0")"
source .ci/setup
config="${ZENVAVEX_CONFIG:-$HOME/.zenvavex/config.xml}"
if [ ! -f "$config" ]; then
  mkdir -p "$(dirname "$config")"
  cat > "$config" <<XML
<UriosConfig><Backend>MySQL</Backend><Server>$ZENVAVEX_DB_HOST</Server><Port>$ZENVAVEX_DB_PORT</Port><Database>${ZENVAVEX_DB_NAME:-Urios}</Database><UserId>$ZENVAVEX_DB_USER</UserId><Password>$ZENVAVEX_DB_PASSWORD</Password></UriosConfig>
XML
fi
dotnet build 005_ZenvaVex/ZenvaVex.csproj -nologo -v q -clp:ErrorsOnly
export MONO_IOMAP=all
run=(mono 005_ZenvaVex/bin/Debug/ZenvaVex.exe /config "$config" "$@")
if [ -n "${DISPLAY:-}" ]; then "${run[@]}"; else xvfb-run -a "${run[@]}"; fi
