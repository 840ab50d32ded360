#!/usr/bin/env bash
# Part of the image manager stand-in: registers the image manager service in Mono's machine registry
# as its Windows installer does, HKLM\SYSTEM\CurrentControlSet\Services\SBSImageManager with
# Start = 2 (automatic). Mono keeps HKLM in /etc/mono/registry/LocalMachine, one lowercase folder a key.
set -euo pipefail
key=/etc/mono/registry/LocalMachine/system/currentcontrolset/services/sbsimagemanager
mkdir -p "$key"
echo '<values><value name="Start" type="int">2</value></values>' > "$key/values.xml"
