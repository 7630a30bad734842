/*
 * Resolution result: file parts, a definition or a path, and the lookup flag that matched.
 */
using System;
using App.Messaging;

namespace App.Messaging {
	internal class ResolvedObjectName  {
		public String FileName;
		public String Directory;
		public String Definition;
		public String FullPath;
		public int Source;
		public ResolvedObjectName () : base(){}
	}
}
