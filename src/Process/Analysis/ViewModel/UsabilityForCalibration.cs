using System.ComponentModel;

namespace Rotor.Process.Analysis.ViewModel
{
    // Возможность использования данного результата в качестве калибратора
    [TypeConverter(typeof(UsabilityForCalibrationEnumConverter))]
    public enum UsabilityForCalibration
    {
        No = 0,
        CanBe = 1,
        Used = 2,
        HaveTo = 3
    }
}
