global using Functions = torronex.Function;
