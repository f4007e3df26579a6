using DataAccess.Entities;
using DeviceDriver;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class StartTests
    {
        public StartTests(DatabaseFixture fixture)
        {
        }

        // App.InitializeDeviceModels keeps a loaded driver's model only when the database knows it by name
        // (then a working device of it makes it start); a new database knows the driver shipped in Drivers.
        [Fact]
        public void NewDatabaseKnowsTheShippedDeviceModel()
        {
            string name = new StandInDeviceModel().Name;
            Assert.NotNull(DeviceModel.SingleOrDefault(o => o.Name == name));
        }
    }
}
