/*
 * Holds the editing metadata for a parameter: the validation delegate that checks its string
 * value, whether it is hidden, and the tooltip to show. The static ParametersDictionary maps
 * parameter names such as "size" or "port" to one shared ParameterProperties instance, so every
 * parameter with the same name reuses one object and its settings. Each entry is built by an
 * object initializer through the public parameterless constructor. The dictionary key, not Tag,
 * identifies the parameter, and the entries leave Tag at its default.
 */
using System.Collections.Generic;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents
{
    /// <summary>
    /// Pропертис для Parameter.
    /// Хранит тег параметра, скрыт он или нет, 
    /// метод валидации и значение для отображения всплывающей подсказки.
    /// </summary>
    public class ParameterProperties
    {
        private string _tag;
        private bool _isHidden;
        /// <summary>
        /// The table fills this with members of ValidationMethods, which take the value string and
        /// return true when it is acceptable.
        /// </summary>
        private ValidationMethod _validation;
        private string _toolTip;

        public string Tag
        {
            get { return _tag; }
            // The setter is private, so only code inside this class can assign Tag, and no table
            // entry does, so it stays null for them.
            private set { _tag = value; }
        }

        /// <summary>
        /// In the table only "ajvnc-server-port", "draw-points-max-count" and "cube-acpect" are
        /// hidden; every other entry sets this to false.
        /// </summary>
        public bool IsHidden
        {
            get { return _isHidden; }
            set { _isHidden = value; }
        }

        public ValidationMethod Validation
        {
            get { return _validation; }
            set { _validation = value; }
        }

        /// <summary>
        /// Hint text for the input. Most entries give an example value in the format their
        /// validator accepts, for example "1024x768" or "10:5".
        /// </summary>
        public string ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        /// <summary>
        /// Used by the object initializers in ParametersDictionary. All fields start at their
        /// defaults: null validator, not hidden, null tooltip and null tag.
        /// </summary>
        public ParameterProperties()
        {
        }

        /// <summary>
        /// Keys use the default case-sensitive string comparer, so "Title" would not find the
        /// "title" entry, and indexing with a missing key throws KeyNotFoundException, which
        /// TryGetValue avoids. Several keys share one validator: "size", "designer-size",
        /// "designer-position" and "cubes" all use SizeValidation, which is why their tooltips show
        /// WxH examples such as "10x10" and "3x2". The field is public, static and not readonly, so
        /// any code can replace the table or change an entry, and every user sees that change.
        /// </summary>
        public static Dictionary<string, ParameterProperties> ParametersDictionary = new Dictionary<string, ParameterProperties>
        {
            {"size", 
                    new ParameterProperties
                        {
                            Validation = ValidationMethods.SizeValidation,
                            IsHidden = false,
                            ToolTip = "Enter valid value, e.g. \"1024x768\""
                        }
            },
            {
                "designer-size", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.SizeValidation,
                        IsHidden = false,
                        ToolTip = "Enter valid value, e.g. \"1024x768\""
                    }
            },
            {
                "designer-position", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.SizeValidation,
                        IsHidden = false,
                        ToolTip = "Enter valid value, e.g. \"10x10\""
                    }
            },
            {
                "cubes", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.SizeValidation,
                        IsHidden = false,
                        ToolTip = "Enter valid value, e.g. \"3x2\""
                    }
            },
            {
                "ip-address", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.IpValidation,
                        IsHidden = false,
                        ToolTip = "Enter valid value, e.g. \"192.186.1.2\""
                    }
            },
            {
                "ajvnc-server-port", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.PortNumberValidation,
                        IsHidden = true,
                        ToolTip = "Enter valid value, e.g. \"8080\""
                    }
            },
            {
                "draw-points-max-count", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.PortNumberValidation,
                        IsHidden = true,
                        ToolTip = "Enter valid value, e.g. \"8080\""
                    }
            },
            {
                "port", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.PortNumberValidation,
                        IsHidden = false,
                        ToolTip = "Enter valid value, e.g. \"8080\""
                    }
            },
            {
                "cube-acpect", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.AspectValidation,
                        IsHidden = true,
                        ToolTip = "Enter valid value, e.g. \"10:5\""
                    }
            },
            {
                "title", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.EmptyStringValidation,
                        IsHidden = false,
                        ToolTip = "This field must not be empty"
                    }
            },
            {
                "grid-spacing", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.OneTo100Validation,
                        IsHidden = false,
                        ToolTip = "Value must be between 1 an 100"
                    }
            },
            {
                "left", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.NotNegativeNumberValidation,
                        IsHidden = false,
                        ToolTip = "Enter a positive number, e.g. 100"
                    }
            },
            {
                "top", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.NotNegativeNumberValidation,
                        IsHidden = false,
                        ToolTip = "Enter a positive number, e.g. 100"
                    }
            },
            {
                "width", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.PositiveNumberValidation,
                        IsHidden = false,
                        ToolTip = "Enter a positive number, e.g. 100"
                    }
            },
            {
                "height", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.PositiveNumberValidation,
                        IsHidden = false,
                        ToolTip = "Enter a positive number, e.g. 100"
                    }
            },
            {
                "auto-repo", 
                new ParameterProperties        
                    {
                        Validation = ValidationMethods.BooleanValidation,
                        IsHidden = false,
                        ToolTip = "Enter valid value, e.g. \"true\"/\"false\"  "
                    }
            }
        };
    }   
}
