using System;namespace App.Caching{internal sealed class HeaderOptions{public bool ShowHeader=true,ShowFooter=true,ShowBorder=true;}}
