// The MAUI implicit usings that the stand-ins themselves rely on.
global using Microsoft.Maui;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Graphics;
