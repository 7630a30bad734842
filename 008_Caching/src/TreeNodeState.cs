using System;namespace App.Caching{internal sealed class TreeNodeState{public bool IsExpanded=true,IsSelected=true;}}
