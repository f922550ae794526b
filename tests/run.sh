#!/usr/bin/env bash
# Builds the solution and runs every test. Starts the local Redis and RabbitMQ servers that the
# tests use (Debian's redis-server and rabbitmq-server, default ports on 127.0.0.1) unless they
# already answer.
set -e
cd "$(dirname "$0")/.."
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
answers 6379 || redis-server --daemonize yes --bind 127.0.0.1 --port 6379 --save '' --appendonly no
answers 5672 || rabbitmq-server -detached
for _ in $(seq 1 120); do
  answers 6379 && answers 5672 && break
  sleep 1
done
dotnet test QuasaRio.Aliyun.slnx
