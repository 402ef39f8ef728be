#!/bin/bash
# Makes the test host "sshost": a network namespace at 10.77.0.2, reached from here through a veth
# pair (10.77.0.1), whose hosts file maps this machine's name to 10.77.0.2. Does nothing if it exists.
ip netns list | grep -q '^sshost' && exit 0
set -e
ip netns add sshost
ip link add veth-ss0 type veth peer name veth-ss1
ip link set veth-ss1 netns sshost
ip addr add 10.77.0.1/24 dev veth-ss0
ip link set veth-ss0 up
ip netns exec sshost ip addr add 10.77.0.2/24 dev veth-ss1
ip netns exec sshost ip link set veth-ss1 up
ip netns exec sshost ip link set lo up
mkdir -p /etc/netns/sshost
printf '127.0.0.1 localhost\n10.77.0.2 %s\n' "$(hostname)" > /etc/netns/sshost/hosts
