/*
 * Describes the shape of the application's XML configuration document as a tree of plain classes
 * that XmlSerializer maps to and from XML. A root Configuration element holds general settings
 * plus a Plugins section (Video, Videowall, Web) and a ScreenCapture section, and Videowall
 * carries a list of Input entries. Each property maps to a child element of the same name unless
 * it is marked as an attribute. XmlSerializer runs each constructor before it overwrites only the
 * values present in the XML, so an element left out of the file keeps its constructor default, or
 * else 0, false or null.
 */
namespace Configuration {
    
    
    /// <summary>
    /// Root of the configuration file: XmlRoot with an empty namespace means the top element must
    /// be named Configuration and carry no namespace, or Deserialize throws. When writing, child
    /// elements come out in the order the properties are declared.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [global::System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Configuration {
        
        private string roomIDField;
        
        private int displayIDField;
        
        private int cloneIDField;
        
        private bool cloneModeField;
        
        private bool showMouseField;
        
        private bool hideTaskbarField;
        
        private bool showBackgroundFormField;
        
        private string serverField;
        
        private bool drawingEnableField;
        
        private PluginsType pluginsField;
        
        private ScreenCaptureType screenCaptureField;
        
        /// <summary>
        /// Only ShowBackgroundForm and DrawingEnable get explicit defaults; every other field
        /// starts at null, 0 or false, so a file that omits DrawingEnable still yields true.
        /// </summary>
        public Configuration() {
            this.showBackgroundFormField = false;
            this.drawingEnableField = true;
        }
        
        public string RoomID {
            get {
                return this.roomIDField;
            }
            set {
                this.roomIDField = value;
            }
        }
        
        public int DisplayID {
            get {
                return this.displayIDField;
            }
            set {
                this.displayIDField = value;
            }
        }
        
        public int CloneID {
            get {
                return this.cloneIDField;
            }
            set {
                this.cloneIDField = value;
            }
        }
        
        public bool CloneMode {
            get {
                return this.cloneModeField;
            }
            set {
                this.cloneModeField = value;
            }
        }
        
        public bool ShowMouse {
            get {
                return this.showMouseField;
            }
            set {
                this.showMouseField = value;
            }
        }
        
        public bool HideTaskbar {
            get {
                return this.hideTaskbarField;
            }
            set {
                this.hideTaskbarField = value;
            }
        }
        
        public bool ShowBackgroundForm {
            get {
                return this.showBackgroundFormField;
            }
            set {
                this.showBackgroundFormField = value;
            }
        }
        
        /// <summary>
        /// Typed as xs:anyURI in XML but held as a plain string, so callers receive the text
        /// exactly as written in the file.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string Server {
            get {
                return this.serverField;
            }
            set {
                this.serverField = value;
            }
        }
        
        public bool DrawingEnable {
            get {
                return this.drawingEnableField;
            }
            set {
                this.drawingEnableField = value;
            }
        }
        
        /// <summary>
        /// No constructor creates this object, so it stays null when the file has no Plugins
        /// element; code reaching into Plugins.Video or similar must allow for that.
        /// </summary>
        public PluginsType Plugins {
            get {
                return this.pluginsField;
            }
            set {
                this.pluginsField = value;
            }
        }
        
        /// <summary>
        /// Null when the file has no ScreenCapture element, for the same reason as Plugins.
        /// </summary>
        public ScreenCaptureType ScreenCapture {
            get {
                return this.screenCaptureField;
            }
            set {
                this.screenCaptureField = value;
            }
        }
    }
    
    /// <summary>
    /// Groups the per-plugin sections; each of the three is null unless its own element is present
    /// in the file.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PluginsType {
        
        private VideoPluginType videoField;
        
        private VideowallPluginType videowallField;
        
        private WebPluginType webField;
        
        public VideoPluginType Video {
            get {
                return this.videoField;
            }
            set {
                this.videoField = value;
            }
        }
        
        public VideowallPluginType Videowall {
            get {
                return this.videowallField;
            }
            set {
                this.videowallField = value;
            }
        }
        
        public WebPluginType Web {
            get {
                return this.webField;
            }
            set {
                this.webField = value;
            }
        }
    }
    
    /// <summary>
    /// Video plugin options; a Video element that is present but empty still yields KeepVLCSettings
    /// true, GDIMode false and Overlay true from the constructor.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class VideoPluginType {
        
        private bool keepVLCSettingsField;
        
        private bool gDIModeField;
        
        private bool overlayField;
        
        public VideoPluginType() {
            this.keepVLCSettingsField = true;
            this.gDIModeField = false;
            this.overlayField = true;
        }
        
        public bool KeepVLCSettings {
            get {
                return this.keepVLCSettingsField;
            }
            set {
                this.keepVLCSettingsField = value;
            }
        }
        
        public bool GDIMode {
            get {
                return this.gDIModeField;
            }
            set {
                this.gDIModeField = value;
            }
        }
        
        public bool Overlay {
            get {
                return this.overlayField;
            }
            set {
                this.overlayField = value;
            }
        }
    }
    
    /// <summary>
    /// Screen capture options with no constructor, so Width, Height, the crop sizes, Quality and
    /// FPSTimeOut are 0 and Aspect is false unless the file sets them. No range checks happen here,
    /// so whatever integer the XML holds reaches the caller unchanged.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ScreenCaptureType {

        private int widthField;
        
        private int heightField;
        
        private int cropWidthField;
        
        private int cropHeightField;
        
        private bool aspectField;
        
        private int qualityField;

        private int fPSTimeOutField;

        public int Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }
        
        public int Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
        
        public int CropWidth {
            get {
                return this.cropWidthField;
            }
            set {
                this.cropWidthField = value;
            }
        }
        
        public int CropHeight {
            get {
                return this.cropHeightField;
            }
            set {
                this.cropHeightField = value;
            }
        }
        
        public bool Aspect {
            get {
                return this.aspectField;
            }
            set {
                this.aspectField = value;
            }
        }
        
        public int Quality {
            get {
                return this.qualityField;
            }
            set {
                this.qualityField = value;
            }
        }
        
        public int FPSTimeOut {
            get {
                return this.fPSTimeOutField;
            }
            set {
                this.fPSTimeOutField = value;
            }
        }
    }
    
    /// <summary>
    /// Single option for the web plugin; SingleProcess is true unless the file sets it to false.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class WebPluginType {
        
        private bool singleProcessField;
        
        public WebPluginType() {
            this.singleProcessField = true;
        }
        
        public bool SingleProcess {
            get {
                return this.singleProcessField;
            }
            set {
                this.singleProcessField = value;
            }
        }
    }
    
    /// <summary>
    /// One entry of the videowall input list, read from attributes rather than child elements, as
    /// in an Input element with id and name attributes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class InputsItemType {
        
        private int idField;
        
        /// <summary>
        /// Backs idSpecified, which follows the XmlSerializer rule for a bool named after another
        /// member plus Specified: it records whether id is present.
        /// </summary>
        private bool idFieldSpecified;
        
        private string nameField;
        
        /// <summary>
        /// Because int cannot be null, a missing id attribute leaves this at 0; check idSpecified
        /// to tell that apart from an explicit id of 0.
        /// </summary>
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public int id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <summary>
        /// The serializer sets this to true when it reads an id attribute, and it writes id only
        /// when this is true, so entries built in code must set it or their id is dropped.
        /// XmlIgnore keeps the flag itself out of the XML.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool idSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
            }
        }
        
        /// <summary>
        /// Null when the name attribute is absent.
        /// </summary>
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    /// <summary>
    /// Videowall plugin options: preview settings, the list of capture inputs and vendor-specific
    /// switches, all false or null unless the file sets them.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class VideowallPluginType {
        
        private bool enabledField;
        
        private bool previewEnabledField;
        
        private int previewWidthField;
        
        private int previewHeightField;
        
        private int previewTimeOutField;
        
        private string inputsPathField;
        
        private InputsItemType[] inputsField;
        
        private bool matroxForceIpxVideoStreamField;
        
        private bool nordeviaDMADirectField;
        
        private bool nordeviaDMADirectPreviewField;
        
        private bool nordeviaForceSqxVideoStreamField;
        
        private bool nordeviaCustomPreviewField;
        
        private string yuanModelField;
        
        /// <summary>
        /// Enabled is the only option that defaults to true; previews stay off, with zero size and
        /// timeout, unless configured.
        /// </summary>
        public VideowallPluginType() {
            this.enabledField = true;
        }
        
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        public bool PreviewEnabled {
            get {
                return this.previewEnabledField;
            }
            set {
                this.previewEnabledField = value;
            }
        }
        
        public int PreviewWidth {
            get {
                return this.previewWidthField;
            }
            set {
                this.previewWidthField = value;
            }
        }
        
        public int PreviewHeight {
            get {
                return this.previewHeightField;
            }
            set {
                this.previewHeightField = value;
            }
        }
        
        public int PreviewTimeOut {
            get {
                return this.previewTimeOutField;
            }
            set {
                this.previewTimeOutField = value;
            }
        }
        
        public string InputsPath {
            get {
                return this.inputsPathField;
            }
            set {
                this.inputsPathField = value;
            }
        }
        
        /// <summary>
        /// Written as an Inputs element wrapping one Input element per entry; IsNullable=false
        /// means null entries are skipped when writing instead of appearing as nil elements.
        /// </summary>
        [global::System.Xml.Serialization.XmlArrayItemAttribute("Input", IsNullable=false)]
        public InputsItemType[] Inputs {
            get {
                return this.inputsField;
            }
            set {
                this.inputsField = value;
            }
        }
        
        public bool MatroxForceIpxVideoStream {
            get {
                return this.matroxForceIpxVideoStreamField;
            }
            set {
                this.matroxForceIpxVideoStreamField = value;
            }
        }
        
        public bool NordeviaDMADirect {
            get {
                return this.nordeviaDMADirectField;
            }
            set {
                this.nordeviaDMADirectField = value;
            }
        }
        
        public bool NordeviaDMADirectPreview {
            get {
                return this.nordeviaDMADirectPreviewField;
            }
            set {
                this.nordeviaDMADirectPreviewField = value;
            }
        }
        
        public bool NordeviaForceSqxVideoStream {
            get {
                return this.nordeviaForceSqxVideoStreamField;
            }
            set {
                this.nordeviaForceSqxVideoStreamField = value;
            }
        }
        
        public bool NordeviaCustomPreview {
            get {
                return this.nordeviaCustomPreviewField;
            }
            set {
                this.nordeviaCustomPreviewField = value;
            }
        }
        
        public string YuanModel {
            get {
                return this.yuanModelField;
            }
            set {
                this.yuanModelField = value;
            }
        }
    }
}
