using System;
using System.IO;
using System.Web;
using System.Collections.Generic;
using Selsania.Flux.Core.Services.XML;
using Selsania.Flux.Core.Services.FileSystem;

namespace Selsania.Flux.Core.Systems.CMS.TemplateGallery
{
    /// <summary>
    /// Cached container of the content types installed
    /// in the settings folder
    /// </summary>
    public class ContentTypes
    {
        /// <summary>
        /// Loads on first access. After ReleaseObject, the next access reloads from disk. A failed
        /// load throws here, and the next access tries again.
        /// </summary>
        public static ContentTypes Types
        {
            get
            {
                // one thread loads the types; the others wait for them to be loaded
                lock (_typesLock)
                {
                    if (_typesObject == null) CreateObject();
                    return _typesObject;
                }
            }
        }

        /// <summary>
        /// The reference is cleared under the lock, but the old watcher is disposed outside it.
        /// Callers still holding the old object keep its data.
        /// </summary>
        public static void ReleaseObject()
        {
            ContentTypes oldTypes;
            lock (_typesLock)
            {
                oldTypes = _typesObject;
                _typesObject = null;
            }
            // the released object's watcher stops, the next one creates its own
            if (oldTypes != null && oldTypes._TemplateWatcher != null) oldTypes._TemplateWatcher.Dispose();
        }

        private static void CreateObject()
        {
            try
            {
                // Assigned before LoadTypes runs. This is only called from Types while the lock is
                // held, so no reader sees a half-loaded object.
                _typesObject = new ContentTypes();
                _typesObject.LoadTypes();
            }
            catch (Exception ex)
            {
                // Clears the half-built object and disposes its watcher. The lock is re-entrant,
                // so taking it again inside Types does not deadlock.
                ReleaseObject();
                throw ex;
            }
        }

        protected List<ContentType> _ContentTypes = new List<ContentType>();
        private FileSystemWatcher _TemplateWatcher = null;
        private static ContentTypes _typesObject = null;
        private static readonly object _typesLock = new object();

        private ContentTypes()
        {
        }

        protected void LoadTypes()
        {
            // Determine all the content types installed in the file system
            var fs = new FileScanService();
            var fp = fs.SearchFilesInWebPath("~/settings/types", "*.type.config", true);
            foreach (string filepath in fp)
            {
                _ContentTypes.Add(new ContentType(filepath));
            }

            // Inter-relate them as they appear by parent name
            foreach (ContentType t in _ContentTypes)
            {
                t.BuildRelationships(_ContentTypes);
            }

            // Setup a file watch on the path so that when it changes,
            // it resets the values and this is re-executed automatically.
            string path = HttpContext.Current.Server.MapPath("~/settings/types/");
            if (Directory.Exists(path))
            {
                _TemplateWatcher = new FileSystemWatcher(path, "*.type.config");
                _TemplateWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime);
                _TemplateWatcher.IncludeSubdirectories = true;
                _TemplateWatcher.Changed += new FileSystemEventHandler(SetFSDirty);
                _TemplateWatcher.Created += new FileSystemEventHandler(SetFSDirty);
                _TemplateWatcher.Deleted += new FileSystemEventHandler(SetFSDirty);
                _TemplateWatcher.Renamed += new RenamedEventHandler(SetFSDirty);
            }
            // Events are enabled only after all handlers are attached.
            if (_TemplateWatcher != null) _TemplateWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Any change, creation, deletion or rename of a type file drops the cache. The reload
        /// happens on the next Types access, not here.
        /// </summary>
        private void SetFSDirty(object sender, FileSystemEventArgs e)
        {
            ReleaseObject();
        }

        public ContentType[] GetAll()
        {
            return _ContentTypes.ToArray();
        }

        public ContentType GetByTypeID(string TypeCode)
        {
            foreach (ContentType ct in _ContentTypes)
            {
                if (ct.TypeID == TypeCode) return ct;
            }
            return null;
        }

        /// <summary>
        /// Returns the types with AddRoot set, in load order.
        /// </summary>
        public ContentType[] GetAddToRoot()
        {
            var ret = new List<ContentType>();
            foreach (ContentType ct in _ContentTypes)
            {
                if (ct.AddRoot) ret.Add(ct);
            }
            return ret.ToArray();
        }

    }
}
