/*
 * Deletes the registry key first, then checks that SSOnlineRepository reports and stores the
 * default web service URL under HKCU. It also checks that an access token written by one instance
 * is read back by a new one.
 */
using Microsoft.Win32;
using Xunit;

namespace SSOnline.Tests
{
    public class SSOnlineRepositoryTests
    {
        private const string RegLocation = "Software/Renviria/Edison/SSOnline";

        [Fact]
        public void WebServiceUrlGerStandardOchSparasAccessTokenLasesTillbaka()
        {
            Registry.CurrentUser.DeleteSubKeyTree(RegLocation, false);
            var repository = new SSOnlineRepository();

            Assert.Equal("https://ss.vendor.example", repository.ReadWebServiceUrl());
            Assert.Equal("https://ss.vendor.example", Registry.CurrentUser.OpenSubKey(RegLocation).GetValue("WebServiceUrl"));

            repository.WriteAccessToken("token-1");
            Assert.Equal("token-1", new SSOnlineRepository().ReadAccessToken());
        }
    }
}
