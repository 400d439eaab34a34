/*
 * Describes a file or directory entry by name, path and an integer Image. Its single constructor
 * requires all five values, since there is no parameterless constructor.
 */
namespace ZalnoRen.Domain
{
	public class FileDocument
	{
		public int Id { get; set; }  
		public int Image { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
        public bool IsDirectory { get; set; }
		
		public FileDocument(int id, int image, string name, string path, bool isDirectory)
		{
			Id = id;
			Image = image;
			Name = name;
			Path = path;
            IsDirectory = isDirectory;
		}
	}
}
