/*
 * Log entry levels in declared order: Information, Warning, Debug, Error, Exception.
 */
using System;
using System.Reflection;

namespace TaltaTor.Models
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum LogLevel
    {
        Information,
        Warning,
        Debug,
        Error,
        Exception,
    }
}
