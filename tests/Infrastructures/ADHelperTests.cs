using RALLAZO.Infrastructures;
using Xunit;

namespace RALLAZO.Tests.Infrastructures
{
    public class ADHelperTests
    {
        [Fact]
        public void NormalizeDNCutsEverythingBeforeTheFirstCN()
        {
            Assert.Equal("CN=John Doe,OU=Staff,DC=corp,DC=local", ADHelper.NormalizeDN("LDAP://dc1/CN=John Doe,OU=Staff,DC=corp,DC=local"));
            Assert.Equal("OU=Staff,DC=corp", ADHelper.NormalizeDN("OU=Staff,DC=corp"));
            Assert.Null(ADHelper.NormalizeDN(null));
        }

        // A failed account lookup (here there is no such account, nor WMI) gives null or, when asked, the
        // library's exception with the cause inside.
        [Fact]
        public void FailedSidLookupReturnsNullOrThrowsInfrastructureException()
        {
            Assert.Null(ADHelper.GetSid("NoSuchDomain", "NoSuchUser", false));
            InfrastructureException ex = Assert.Throws<InfrastructureException>(() => ADHelper.GetSid("NoSuchDomain", "NoSuchUser", true));
            Assert.NotNull(ex.InnerException);
        }
    }
}
