/*
 * Exception type that adds no members of its own, passing an optional message and inner cause
 * through to Exception so callers can catch it on its own.
 */
using System;

namespace Synovia.Core.Features
{
    public class FeatureInstallationException : Exception
    {

        public FeatureInstallationException()
        {
        }

        public FeatureInstallationException(string message)
            : base(message)
        {
        }

        public FeatureInstallationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
