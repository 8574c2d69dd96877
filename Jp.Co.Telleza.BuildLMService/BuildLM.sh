#!/bin/sh
# Starts the BuildLM tool on Linux (BuildLMService runs this script, as BuildLM.exe on Windows):
# BuildLM.dll of the LMBuildTool package, with the arguments unchanged.
dll=$(rpm -ql LMBuildTool | grep '/BuildLM\.dll$' | head -n 1)
if [ -z "$dll" ]; then
  echo "BuildLM.dll not found in package LMBuildTool" >&2
  exit 1
fi
exec dotnet "$dll" "$@"
