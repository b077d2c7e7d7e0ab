/*
 * Data holders for installer failures: each InstallerError carries a message, details and an
 * optional exception, and InstallerErrorDetails groups such errors and exceptions with a page
 * type.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.Errors
{
  public class InstallerError
  {
    public InstallerError()
    {
      // Each instance gets a fresh GUID here, and ErrorId has no setter, so the identifier never
      // changes afterwards.
      ErrorId = Guid.NewGuid();
    }

    public Guid ErrorId { get; }

    public string Message { get; set; }
    public string Details { get; set; }
    public Exception Exception { get; set; }

    public string AllDetails
    {
      // Joins the two parts with no separator, and a null part counts as empty: "Failed." and
      // "Disk full" give "Failed.Disk full".
      get { return Message + Details; }
    }
  }

  public class InstallerErrorDetails
  {
    public List<InstallerError> Errors { get; set; }
    public List<Exception> Exceptions { get; set; }
    public Type BackPageType { get; set; }
  }
}
