/*
 * Each reply lacks a usable result (no result field, invalid JSON, or null) and must raise
 * FeatureInstallationException wrapping the parser's own exception.
 */
using Synovia.Core.Features;
using Xunit;

namespace Synovia.Core.Tests
{
    public class ResponseParserTests
    {
        [Theory]
        [InlineData("{\"data\": {}}")]
        [InlineData("not json")]
        [InlineData(null)]
        public void ReplyWithoutResultIsRefused(string reply)
        {
            var parser = new FeatureInstallationResponseParser();

            var exception = Assert.Throws<FeatureInstallationException>(() => parser.ValidateUploadResult(reply));
            Assert.IsType<ResponseParser.ResponseParserException>(exception.InnerException);
        }
    }
}
