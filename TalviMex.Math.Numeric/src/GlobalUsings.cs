// One class, one name: Expression names torronex.Function as Functions.
global using Functions = torronex.Function;
// NuLib's Equation names TFraction by its older name.
global using TDrob = TalviMex.Math.Numeric.TFraction;
