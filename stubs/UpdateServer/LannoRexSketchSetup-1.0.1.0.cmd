@echo off
rem Placeholder for the LannoRex Sketch 1.0.1.0 installer, served by the update list in this folder
rem (stubs/UpdateServer). It installs nothing.
echo This placeholder stands in for the LannoRex Sketch 1.0.1.0 installer; it installs nothing.
