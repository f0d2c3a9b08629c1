using Xunit;
namespace BelriNex.Tests.Model
{
    public class SmokeTests
    {
        [Fact]
        public void MakeDefault()
        {
            var user = ModelFixture.NewUser();
            foreach (var b in user.City.Buildings) System.Console.WriteLine(b);
        }
    }
}
