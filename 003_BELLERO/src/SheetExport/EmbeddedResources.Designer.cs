namespace SheetExport {
    /// <summary>
    ///   Classe di risorse idonea per la ricerca di stringhe localizzate e simili, con tipizzazione avanzata.
    /// </summary>
    // Questa classe è stata generata automaticamente dalla classe StronglyTypedResourceBuilder.
    // tramite uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire nuovamente ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class EmbeddedResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EmbeddedResources() {
        }
        
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringResources.GetResourceString(76895), typeof(EmbeddedResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte le
        ///   ricerche di risorse eseguite utilizzando questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static byte[] Chart01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(76966), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Chiave01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(76981), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Export01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(76998), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Export02 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77015), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Export03 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77032), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] ExposeTable {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77049), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] filter01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77072), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] form {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77089), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Form01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77098), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Form02 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77111), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] model01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77124), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Open01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77139), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] RowColumn {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77152), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Send01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77171), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Sheet01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77184), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Sheet02 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77199), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Table01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77214), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Taskpane01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77229), resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Template01 {
            get {
                object obj = ResourceManager.GetObject(StringResources.GetResourceString(77250), resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
