using System;
using System.IO;

/// <summary>Each test keeps the game's settings and saves in a documents folder of its own, removed after it.</summary>
public abstract class OwnDocuments : IDisposable
{
	protected readonly string documents = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected OwnDocuments()
	{
		Directory.CreateDirectory(documents);
		GameHost.UseDocumentsFolder(documents);
	}

	public void Dispose()
	{
		GameHost.UseDocumentsFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
		Directory.Delete(documents, true);
	}
}
