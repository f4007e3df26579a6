/*
 * Returns one SQL command that creates the InnoDB table MatrixBiomaterial, which links a result
 * interpretation matrix and a test to an optional biomaterial.
 */
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo6a : Update
    {
        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // IdBiomaterial is the only nullable reference, so a row may name no biomaterial. With
            // ON DELETE RESTRICT, a matrix, test or biomaterial that is still referenced here
            // cannot be deleted.
            return new[] {
                "CREATE TABLE `ROTOR_DB_dbo`.`MatrixBiomaterial` (`Id` BIGINT(20) NOT NULL AUTO_INCREMENT, `IdMatrix` BIGINT(20) NOT NULL, `IdTest` BIGINT(20) NOT NULL, `IdBiomaterial` BIGINT(20), PRIMARY KEY (`Id`), CONSTRAINT `FK_MatrixBiomaterial_Matrix` FOREIGN KEY `FK_MatrixBiomaterial_Matrix` (`IdMatrix`) REFERENCES `ResultInterpretationMatrices` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT, CONSTRAINT `FK_MatrixBiomaterial_Biomaterial` FOREIGN KEY `FK_MatrixBiomaterial_Biomaterial` (`IdBiomaterial`) REFERENCES `Biomaterials` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT, CONSTRAINT `FK_MatrixBiomaterial_Test` FOREIGN KEY `FK_MatrixBiomaterial_Test` (`IdTest`) REFERENCES `Tests` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT ) ENGINE = InnoDB;",
            };
        }
    }
}
