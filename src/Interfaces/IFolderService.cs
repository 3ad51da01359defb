/*
 * Checks for and creates directories and resolves personal folders by name. CreatePersonalFolder
 * returns a string.
 */
namespace MivoTro.Interfaces
{
    public interface IFolderService
    {
        bool Exists(string path);

        string GetPersonalFolder(string folderName);

        void CreateDirectory(string path);

        string CreatePersonalFolder(string folderName);
    }
}
