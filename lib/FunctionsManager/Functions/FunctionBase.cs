using System;

namespace FunctionsManager.Functions
{
    /// <summary>
    /// A function of the program that a menu item can start, known by its SystemName.
    /// </summary>
    public abstract class FunctionBase
    {
        public string SystemName { get; set; }

        public string Name { get; set; }

        public Uri PathToSmallPic { get; set; }

        public Uri PathToLargePic { get; set; }
    }
}
