/*
 * Exception that carries a list of InstallerError records; it sets no message of its own, so
 * Message is the base default.
 */
using System;
using System.Collections.Generic;
using GalraNo.Api.Nexus.Common.Errors;

namespace GalraNo.Api.Nexus.Common.Exceptions
{
  public class InstallerException : Exception
  {
    public InstallerException(List<InstallerError> errors)
    {
      Errors = errors;
    }

    public List<InstallerError> Errors { get; }
  }
}
