/*
 * Contract for a menu migration: a Version number and a Run step returning bool.
 */
namespace ConsultaAlunos.Models.Migrations.Menus
{
    interface IMigrateMenu
    {
        bool Run();

        int Version { get; }

    }
}
