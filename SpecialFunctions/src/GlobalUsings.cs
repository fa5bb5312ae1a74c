// Name joins: Functions is the class of function names that builds.
global using Functions = torronex.Function;
