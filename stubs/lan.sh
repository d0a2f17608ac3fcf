#!/usr/bin/env bash
# lan.sh CMD...: runs CMD on a LAN of the project's own, never on this machine's network.
# Two network namespaces joined by a veth pair: CMD in one (10.0.36.1), the built
# ECHONET Lite stand-in (stubs/AirconStub) in the other (10.0.36.2). AIRCON_UNITS replaces the
# stand-in's units (EOJ:PRODUCT:SERIAL ...). Exits with CMD's status. Needs root; builds nothing.
set -u
here=$(cd "$(dirname "$0")" && pwd)
units=${AIRCON_UNITS:-"013001:YCY-4043SNX:000000000002 013002:YC-4043SX:000000000001 013003:YC-2800SX:000000000000 029001:LIGHT:000000000003"}
app=airy-app-$$
dev=airy-dev-$$
stub=

cleanup()
{
    [ -n "$stub" ] && kill "$stub" 2>/dev/null && wait "$stub" 2>/dev/null
    ip netns del "$app" 2>/dev/null
    ip netns del "$dev" 2>/dev/null
}
trap cleanup EXIT

set -e
ip netns add "$app"
ip netns add "$dev"
ip link add "va$$" netns "$app" type veth peer name "vd$$" netns "$dev"
for side in "$app:va$$:10.0.36.1:10.0.36.2" "$dev:vd$$:10.0.36.2:10.0.36.1"; do
    IFS=: read -r ns link addr peer <<< "$side"
    ip -n "$ns" link set lo up
    ip -n "$ns" addr add "$addr/24" dev "$link"
    ip -n "$ns" link set "$link" up
    ip -n "$ns" route add default via "$peer"
done

# shellcheck disable=SC2086
ip netns exec "$dev" dotnet "$here/AirconStub/bin/Debug/net10.0/AirconStub.dll" $units &
stub=$!
for _ in $(seq 50); do
    ip netns exec "$dev" ss -lun | grep -q ':3610 ' && break
    sleep 0.2
done
set +e

ip netns exec "$app" "$@"
