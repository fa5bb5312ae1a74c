// Function names are torronex's (PLAN.md decision 2).
global using Functions = torronex.Function;
