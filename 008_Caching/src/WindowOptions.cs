using System;namespace App.Caching{internal sealed class WindowOptions{public bool AllowResize=true,AllowMove=true,IsLocked=false;}}
