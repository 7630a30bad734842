/*
 * Defines a SqlNode holding two BigNumber4 values and a writable Value field that subclasses such
 * as MultiPartExpression fill. It also has two generic helpers that act only when an XOR of their
 * numeric arguments matches a fixed number, and a nested State record of cached node data.
 */
using System;
using System.ComponentModel;
using System.Data.Common;

namespace DataAccess
{
	internal class ResourceApplier : SqlNode
	{
		private BigNumber4 first;

		private TemplateWriter.ContextHolder context = new TemplateWriter.ContextHolder();

		/// <summary>
		/// Left unset here; the base constructor never assigns it, so it stays null unless a
		/// subclass or other code writes it.
		/// </summary>
		internal BigNumber4 Value;

		public ResourceApplier(BigNumber4 A_0, BigNumber4 A_1)
		{
			this.context.Context = null as BigNumber4;
			this.first = null;
			this.context.Context = A_0 as BigNumber4;
			this.first = A_1;
		}

		static ResourceApplier()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public BigNumber4 GetStateValue()
		{
			return this.context.Context as BigNumber4;
		}

		public BigNumber4 GetFirst()
		{
			return this.first;
		}

		internal static Exception CreateException<T0>(T0 A_0, short A_1, short A_2) where T0 : RowUpdatedEventArgs
		{
			// Returns the event's Errors only when A_1 XOR A_2 equals 30, for example 10 and 20
			// (01010 ^ 10100 = 11110); otherwise it returns null.
			if (((A_2 ^ A_1) - 30) == 0)
			{
				return A_0.Errors;
			}

			return null;
		}

		internal static void ApplyResources<T0, T1, T2>(T0 A_0, T2 A_1, T1 A_2, short A_3, int A_4) where T0 : ComponentResourceManager where T1 : class
		{
			// Calls ApplyResources only when A_3 XOR A_4 equals 52. A_2 is passed as the object
			// name through an as-cast, so a non-string argument becomes null.
			if (((A_3 ^ A_4) - 52) == 0)
			{
				A_0.ApplyResources(A_1, A_2 as string);
			}
		}

		internal sealed class State
		{
			internal ProtocolSession2 node;

			internal object cachedLeft;

			internal object cachedRight;

			internal object cachedExtra;

			internal byte[] rawBytes;

			internal string textValue;

			internal string alias;

			internal string tableName;

			internal State()
			{
			}
		}
	}
}
