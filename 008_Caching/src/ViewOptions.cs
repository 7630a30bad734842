using System;namespace App.Caching{internal sealed class ViewOptions{public bool IsEnabled=true,IsVisible=true,IsCompact=false;}}
