/*
 * Checks that Uf2Cuf maps the abbreviation SP to the state code 35.
 */
using NFeModelo55Emissor.Shared.Extensions;
using Xunit;

namespace NFeModelo55.Tests
{
    public class SharedTests
    {
        [Fact]
        public void Uf2Cuf_gives_the_state_code()
        {
            Assert.Equal("35", "SP".Uf2Cuf());
        }
    }
}
