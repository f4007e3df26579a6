/*
 * Removes leftover driver files in a free-style step rather than through SQL. FreeStyleUpdate
 * builds a list of relative paths under Drivers, covering three driver folders, and hands the
 * whole list to UpdateDataFiles.RemoveExcessFiles in one call. No database command or entity type
 * is supplied by this class.
 */
using System.Collections.Generic;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo22_s : Update
    {
        public override void FreeStyleUpdate()
        {
            // The paths are verbatim strings with backslash separators, relative to no fixed root
            // given here. Within each folder the files come first, then the en subfolder's file,
            // then en, then the folder itself. Every directory entry therefore follows all entries
            // inside it, so a caller that works through the list in order reaches a folder only
            // after its contents. The two entries ending in Defaults have no extension and could
            // be files or folders.
            List<string> fileMasks = new List<string>() { @"Drivers\BioRadIQ5Higher\BioRadIQ5.dll",
@"Drivers\BioRadIQ5Higher\BioRadIQ5Higher.dll",
@"Drivers\BioRadIQ5Higher\CalculationLib.dll",
@"Drivers\BioRadIQ5Higher\CommonLib.dll",
@"Drivers\BioRadIQ5Higher\ControlLibrary.dll",
@"Drivers\BioRadIQ5Higher\DataAccess.dll",
@"Drivers\BioRadIQ5Higher\DeviceDriverLib.dll",
@"Drivers\BioRadIQ5Higher\DeviceManager.dll",
@"Drivers\BioRadIQ5Higher\ICSharpCode.SharpZipLib.dll",
@"Drivers\BioRadIQ5Higher\MethodicDescriptionLib.dll",
@"Drivers\BioRadIQ5Higher\RibbonControlsLibrary.dll",
@"Drivers\BioRadIQ5Higher\RotorLibrary.dll",
@"Drivers\BioRadIQ5Higher\SubSonic.Core.dll",
@"Drivers\BioRadIQ5Higher\Utilities.dll",
@"Drivers\BioRadIQ5Higher\VersionMigrator.dll",
@"Drivers\BioRadIQ5Higher\WPFToolkit.dll",
@"Drivers\BioRadIQ5Higher\WPFVisifire.Charts.dll",
@"Drivers\BioRadIQ5Higher\en\ControlLibrary.resources.dll",
@"Drivers\BioRadIQ5Higher\en",
@"Drivers\BioRadIQ5Higher",
@"Drivers\RotorGene3000Extended\CalculationLib.dll",
@"Drivers\RotorGene3000Extended\CommonLib.dll",
@"Drivers\RotorGene3000Extended\ControlLibrary.dll",
@"Drivers\RotorGene3000Extended\DataAccess.dll",
@"Drivers\RotorGene3000Extended\DeviceDriverLib.dll",
@"Drivers\RotorGene3000Extended\DeviceManager.dll",
@"Drivers\RotorGene3000Extended\ICSharpCode.SharpZipLib.dll",
@"Drivers\RotorGene3000Extended\Interop.CHILKATXMLLib.dll",
@"Drivers\RotorGene3000Extended\Interop.FarEdgeLibrary.dll",
@"Drivers\RotorGene3000Extended\Interop.FarEdgeVersioning.dll",
@"Drivers\RotorGene3000Extended\Interop.olelib.dll",
@"Drivers\RotorGene3000Extended\Interop.RGProject.dll",
@"Drivers\RotorGene3000Extended\Interop.Scripting.dll",
@"Drivers\RotorGene3000Extended\Interop.VBA.dll",
@"Drivers\RotorGene3000Extended\MethodicDescriptionLib.dll",
@"Drivers\RotorGene3000Extended\RibbonControlsLibrary.dll",
@"Drivers\RotorGene3000Extended\Rotor-Gene 3000Defaults",
@"Drivers\RotorGene3000Extended\RotorGene3000.dll",
@"Drivers\RotorGene3000Extended\RotorGene3000Extended.dll",
@"Drivers\RotorGene3000Extended\RotorGeneBase.dll",
@"Drivers\RotorGene3000Extended\RotorLibrary.dll",
@"Drivers\RotorGene3000Extended\SubSonic.Core.dll",
@"Drivers\RotorGene3000Extended\Utilities.dll",
@"Drivers\RotorGene3000Extended\VersionMigrator.dll",
@"Drivers\RotorGene3000Extended\winapi32.dll",
@"Drivers\RotorGene3000Extended\Winapi32Utils.dll",
@"Drivers\RotorGene3000Extended\WPFToolkit.dll",
@"Drivers\RotorGene3000Extended\WPFVisifire.Charts.dll",
@"Drivers\RotorGene3000Extended\en\ControlLibrary.resources.dll",
@"Drivers\RotorGene3000Extended\en",
@"Drivers\RotorGene3000Extended",
@"Drivers\RotorGene6000Extended\CalculationLib.dll",
@"Drivers\RotorGene6000Extended\CommonLib.dll",
@"Drivers\RotorGene6000Extended\ControlLibrary.dll",
@"Drivers\RotorGene6000Extended\DataAccess.dll",
@"Drivers\RotorGene6000Extended\DeviceDriverLib.dll",
@"Drivers\RotorGene6000Extended\DeviceManager.dll",
@"Drivers\RotorGene6000Extended\ICSharpCode.SharpZipLib.dll",
@"Drivers\RotorGene6000Extended\Interop.RGProject.dll",
@"Drivers\RotorGene6000Extended\Interop.Scripting.dll",
@"Drivers\RotorGene6000Extended\Interop.VBA.dll",
@"Drivers\RotorGene6000Extended\MethodicDescriptionLib.dll",
@"Drivers\RotorGene6000Extended\RibbonControlsLibrary.dll",
@"Drivers\RotorGene6000Extended\Rotor-Gene 6000Defaults",
@"Drivers\RotorGene6000Extended\RotorGene6000.dll",
@"Drivers\RotorGene6000Extended\RotorGene6000Extended.dll",
@"Drivers\RotorGene6000Extended\RotorGeneBase.dll",
@"Drivers\RotorGene6000Extended\RotorLibrary.dll",
@"Drivers\RotorGene6000Extended\SubSonic.Core.dll",
@"Drivers\RotorGene6000Extended\Utilities.dll",
@"Drivers\RotorGene6000Extended\VersionMigrator.dll",
@"Drivers\RotorGene6000Extended\winapi32.dll",
@"Drivers\RotorGene6000Extended\Winapi32Utils.dll",
@"Drivers\RotorGene6000Extended\WPFToolkit.dll",
@"Drivers\RotorGene6000Extended\WPFVisifire.Charts.dll",
@"Drivers\RotorGene6000Extended\en\ControlLibrary.resources.dll",
@"Drivers\RotorGene6000Extended\en",
@"Drivers\RotorGene6000Extended" };                          

            // The list is passed as built, with no existence check beforehand. No try/catch wraps
            // the call, so any exception it throws leaves FreeStyleUpdate. New folders can follow
            // the same pattern: files, then subfolders, then the folder.
            UpdateDataFiles.RemoveExcessFiles(fileMasks);
        }
    }
}
