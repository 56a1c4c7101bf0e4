using System.Runtime.Serialization;
using System.Drawing;

namespace Visualization
{
  /// <summary>
  /// An object to hold the source's graphical description: shape position and size
  /// </summary>
  [DataContract]
  public class SourceDescription
  {
    /// <summary>
    /// Both stay null until assigned; null means the source has no stored size or position yet.
    /// </summary>
    Size? _Size = null;
    Point? _XYPosition = null;

    /// <summary>
    /// Serializing the property, not the field, keeps the member names in the data contract as Size
    /// and XYPosition.
    /// </summary>
    [DataMember]
    public Size? Size { get => _Size; set => _Size = value; }

    [DataMember]
    public Point? XYPosition { get => _XYPosition; set => _XYPosition = value; }
  }  
}
