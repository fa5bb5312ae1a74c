// Name joins (PLAN.md decision 2): Functions is the class of function names that builds.
global using Functions = torronex.Function;
