// Name joins: this plugin calls the program's classes by their later names;
// each name points at the class that builds in 002 (as in TalviMex/src/GlobalUsings.cs).
global using RegionBase = TalviMex.Control.CommonControl;
