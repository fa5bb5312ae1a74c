// Function names are torronex's.
global using Functions = torronex.Function;
