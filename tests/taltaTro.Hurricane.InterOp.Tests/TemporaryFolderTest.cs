using System;
using System.IO;

namespace taltaTro.Hurricane.InterOp.Tests
{
    /// <summary>
    /// Gives each test a new folder under the temporary path and removes it afterwards.
    /// </summary>
    public abstract class TemporaryFolderTest : IDisposable
    {
        protected readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public virtual void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}
