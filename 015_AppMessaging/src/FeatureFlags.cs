/*
 * Answers on/off questions for numbered features: most numbers are fixed on, and two depend on
 * whether the default context reports a desktop server.
 */
using System;

namespace App.Messaging {
	internal sealed class FeatureFlags {
		internal const int FeatureNine = 9;
		internal const int FeatureTen = 10;
		internal const int FeatureFour = 4;
		public const int FeatureTwelve = 12;
		internal const int FeatureTwo = 2;
		internal const int FeatureThree = 3;
		internal const int FeatureEight = 8;
		internal const int FeatureOne = 1;
		internal const int FeatureFive = 5;
		internal const int FeatureSeven = 7;
		internal const int FeatureEleven = 11;
		/// <summary>
		/// True only when a default context exists and its SERVER_SOFTWARE variable starts with a
		/// fixed server-software prefix; with no default context the result is false.
		/// </summary>
		internal static bool IsDesktopServer() {
			IRecordView view = ContextProvider.GetDefaultContext();
			if (view != null && view.GetSource().GetVariable("SERVER_SOFTWARE").StartsWith("MelmeTro Desktop Server")) {
				return true;
			}
			
			return false;
		}
		/// <summary>
		/// Numbers 2, 3, 4, 5, 7, 8, 10 and 12 are always on. Number 1 is on except on a desktop
		/// server, and 9 is on only on one. Numbers 6 and 11, and any number not listed, reach the
		/// default and are off.
		/// </summary>
		internal static bool IsEnabled(int feature) {
			bool enabled = false;
			switch (feature) {
				case 1:
					if (IsDesktopServer()) {
						enabled = false;
					} else {
						enabled = true;
					}
					
					break;
				case 2:
					enabled = true;
					break;
				case 8:
					enabled = true;
					break;
				case 3:
					enabled = true;
					break;
				case 4:
					enabled = true;
					break;
				case 5:
					enabled = true;
					break;
				case 7:
					enabled = true;
					break;
				case 10:
					enabled = true;
					break;
				case 12:
					enabled = true;
					break;
				case 9:
					if (IsDesktopServer()) {
						enabled = true;
					} else {
						enabled = false;
					}
					
					break;
				default:
					enabled = false;
					break;
			}
			
			return enabled;
		}
	}
}
