/*
 * Message-only exception type; the constructor hands its text to the base Exception.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Exceptions
{
  public class PreconditionFailedException : Exception
  {
    public PreconditionFailedException(string message) : base(message)
    {
    }
  }
}
