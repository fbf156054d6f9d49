// The game's files use the Swing library's types, and its sub-namespaces by their last name,
// without importing them.
global using Swing;
global using Swing.Geometry;
global using Swing.Farseer.Stick;
global using Swing.PatchAnimation;
global using Geometry = Swing.Geometry;
global using Stick = Swing.Farseer.Stick;
global using PatchAnimation = Swing.PatchAnimation;
