/*
 * Message-only exception type; the constructor passes its text to the base Exception.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Exceptions
{
  public class GeneralException : Exception
  {
    public GeneralException(string message) : base(message)
    {
    }
  }
}
