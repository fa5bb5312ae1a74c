// Name joins: later files call these classes by other names; each name points
// at the class that builds.
global using RegionBase = TalviMex.Control.CommonControl;
global using Worksheet = TalviMex.Control.CanvasControl;
global using AreaRegion = TalviMex.Control.AreaControl;
global using WorksheetInfo = TalviMex.Control.CanvasInfo;
global using WorksheetStatus = TalviMex.Control.CanvasStatus;
global using MathRegion = TalviMex.Control.MathControl;
global using TextRegion = TalviMex.Control.TextControl;
global using VariousList = torronex.VariousList;
global using VariousItem = torronex.VariousItem;
global using Function = torronex.Function;
global using Functions = torronex.Function;
global using HistoryStepBase = TalviMex.Control.UnReDO_Common;
global using PlotPoint = TalviMex.Control.Vertex2D;
global using PlotPoint3D = TalviMex.Control.Vertex3D;
global using CommonAction = TalviMex.Control.CommonActionEventHandler;
