/*
 * Holds a process-wide package factory: GetFactory creates a PackageFactory on first use, and
 * SetFactory replaces it, where passing null makes the next GetFactory create a fresh one.
 */
using System.IO;
using SpreadsheetGear.IO.Packaging;

namespace SpreadsheetGear.Extensions
{
    internal abstract class Factory
    {
        internal const bool UseNewPackaging = true;

        private static Factory _factory;

        internal abstract IPackage OpenPackage(Stream stream, FileMode fileMode, FileAccess fileAccess, CalculationSettings locale);

        public static Factory GetFactory()
        {
            if (_factory == null)
            {
                _factory = new PackageFactory();
            }

            return _factory;
        }

        public static void SetFactory(Factory factory)
        {
            _factory = factory;
        }
    }
}
