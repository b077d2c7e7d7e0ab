/*
 * Adds a conditional-format append used to build the curl command. If either the format or the
 * parameter is null or whitespace, the builder is returned unchanged; a null builder throws. For
 * example, " -d '{0}'" with "{}" appends " -d '{}'".
 */
using System;
using System.Text;

namespace GalraNo.Api.Common.Authentication
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendIfNotEmpty(this StringBuilder stringBuilder, string message, string param)
        {
            if (stringBuilder == null) 
                throw new ArgumentNullException("stringBuilder");
            if (string.IsNullOrWhiteSpace(message))
                return stringBuilder;
            return (string.IsNullOrWhiteSpace(param))
                ? stringBuilder
                : stringBuilder.AppendFormat(message, param);
        }
    }
}
