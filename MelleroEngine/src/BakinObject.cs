using System;
using Mellero.Common.Resource;

namespace Mellero.Engine
{
    /// <summary>
    /// Base class for bakin's plugin script classes.
    /// </summary>
    public class BakinObject
    {
        public string sourceName;
        public Mellero.Common.Catalog catalog = null;
        public MapCharacter mapChr = null;
        public MapScene mapScene = null;
        public ScriptRunner runner = null;
        /// <summary>
        /// Set outside this file; while it is true the object is still constructed and wired,
        /// nothing here reads it.
        /// </summary>
        internal bool hasError = false;

        /// <summary>
        /// Every hook is an empty virtual, so a script overrides only the ones it needs.
        /// </summary>
        public virtual void Start()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Destroy()
        {
        }

        public virtual void BeforeUpdate()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void AfterDraw()
        {
        }

        /// <summary>
        /// Binds the script to its source, catalog, character and scene. runner is not assigned
        /// here and stays null unless set elsewhere.
        /// </summary>
        internal void setInfo(string sourceName, Mellero.Common.Catalog catalog, MapCharacter mapChr, MapScene mapScene)
        {
            this.sourceName = sourceName;
            this.catalog = catalog;
            this.mapChr = mapChr;
            this.mapScene = mapScene;
        }
    }

    /// <summary>
    /// Attribute to specify that this method should be exposed to bakin runtime environment.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class BakinFunction : Attribute
    {
        public BakinFunction()
        {
        }

        /// <summary>
        /// Description of this method.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Specify group name of this method if you want.
        /// </summary>
        public string Group { get; set; }
    }
}
