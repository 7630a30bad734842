/*
 * Exception type with only a parameterless constructor, carrying no message or data.
 */
using System;

namespace App.Messaging {
  internal sealed class LicenseFailure: Exception {
    public LicenseFailure() : base(){
    }
  }
}
