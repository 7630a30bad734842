using System;namespace App.Caching{internal sealed class ColumnOptions{public bool IsRequired=true,IsSortable=true,IsHidden=false;}}
