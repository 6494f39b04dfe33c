#!/usr/bin/env bash
# lanrilin.sh test  : installs what is missing, builds, starts the stand-ins and runs all tests
# lanrilin.sh start : builds if needed, starts the stand-ins and runs the program
# lanrilin.sh packages : prints the Debian packages the project needs
# A stand-in folder stubs/<name>/ may hold `packages` (its Debian packages) and `start` (a script
# that sets it up and starts it, idempotent; what it prints to standard output is evaluated here,
# e.g. `export PRINT_SPOOL_DIR=...`).
set -eu
cd "$(dirname "$0")"
root=$PWD
export MONO_IOMAP=all

packages() {
  echo mono-complete xvfb sqlite3 libsqlite3-0 make gcc $(cat "$root"/stubs/*/packages 2>/dev/null)
}

install() {
  local missing=""
  for p in $(packages); do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
  if [ -n "$missing" ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
  fi
}

build() {
  dotnet build "$root/src/lanrilin.csproj" -nologo -v q
}

standins() {
  if [ -z "${DISPLAY:-}" ]; then
    # Xvfb picks a free display and prints its number once it is ready.
    exec 3< <(Xvfb -displayfd 1 -screen 0 1280x800x24 -screen 1 800x600x24 +xinerama 2>/dev/null)
    trap "kill $! 2>/dev/null; wait $! || true" EXIT
    read -r display <&3
    export DISPLAY=:$display
  fi
  for start in "$root"/stubs/*/start; do
    [ -x "$start" ] && eval "$("$start")"
  done
  return 0
}

case "${1:-}" in
  test)
    install
    build
    dotnet build "$root/tests/lanrilin.Tests.csproj" -nologo -v q
    standins
    log=$(mktemp)
    set +e
    LANRILIN_BUILD="$root/build" mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
      "$root/tests/bin/lanrilin.Tests.dll" -noshadow -noappdomain | tee "$log"
    rc=${PIPESTATUS[0]}
    set -e
    # The runner's summary, as the plain closing line 'N passed, N failed'.
    sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" | tail -n 1 |
      { read -r total errors failed skipped && echo "tests: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
    exit "$rc"
    ;;
  packages)
    packages
    ;;
  start)
    install
    build
    standins
    cd "$root/build"
    mono lanrilin.exe
    ;;
  *)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
