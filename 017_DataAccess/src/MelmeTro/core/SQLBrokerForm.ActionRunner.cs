/*
 * Runs a stored callback on a batch of items through a synchronous invoker once a validator
 * accepts them. If validation fails or the callback throws, the owner's arm delegate, when set,
 * gets the same items, and exceptions are logged as critical first.
 */
using System;

using System.ServiceProcess;
using System.Windows.Forms;

using System.Data.Common;
using System.Security.Cryptography;
using MelmeTro;

namespace MelmeTro.core
{
	public partial class SQLBrokerForm : Form
	{
		private sealed partial class ActionRunner
		{
			/// <summary>
			/// Checks items as a set; on a pass the callback runs, otherwise arm does.
			/// </summary>
			private void DispatchPrimary()
			{
				try
				{
					if (armOwner.Validator.IsValidSet(items))
					{
						syncInvoker.Invoke(callback, new object[] { items });
					}
					else if (armOwner.arm != null)
					{
						syncInvoker.Invoke(armOwner.arm, new object[] { items });
					}
				}
				catch (Exception ex)
				{
					string message = ConnectionOption.DecodeString(8, 1116063187, 4);
					object[] args = new object[1];
					args[0] = prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, 'ɲ', 635);
					// Builds a critical trace entry from a decoded message template and the
					// exception text.
					global::DataAccess.TraceLog.WriteCritical(SQLBrokerExceptions.LocalizedMessage(message, args));
					// Arm still gets the items after a callback failure; an exception from arm
					// itself is discarded.
					if (armOwner.arm != null)
					{
						try
						{
							syncInvoker.Invoke(armOwner.arm, new object[] { items });
						}
						catch
						{
						}
					}
				}
			}

			/// <summary>
			/// Same flow as DispatchPrimary but with the IsValidList check (the start).
			/// </summary>
			private void DispatchSecondary()
			{
				try
				{
					if (armOwner.Validator.IsValidList(items))
					{
						syncInvoker.Invoke(callback, new object[] { items });
					}
					else if (armOwner.arm != null)
					{
						syncInvoker.Invoke(armOwner.arm, new object[] { items });
					}
				}
				catch (Exception ex)
				{
					string message = TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.TableCloningModifier), 4, 1094142222);
					object[] args = new object[1];
					args[0] = prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, '3', 58);
					global::DataAccess.TraceLog.WriteCritical(SQLBrokerExceptions.LocalizedMessage(message, args));
					if (armOwner.arm != null)
					{
						try
						{
							syncInvoker.Invoke(armOwner.arm, new object[] { items });
						}
						catch
						{
						}
					}
				}
			}

			/// <summary>
			/// Runs once before ActionRunner is first used, so the resolver is registered before
			/// any dispatch.
			/// </summary>
			static ActionRunner()
			{
				global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
