/*
 * Interface that supplies the current time as a UTC DateTime.
 */
using System;

namespace GalraNo.Api.Common.DateTimes
{
    public interface IDateTimeSource
    {
        DateTime GetUtcTime();
    }
}
