namespace Matrox.MatroxAPIInterop
{
    /// <summary>
    /// Класс информации о входе.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// Ширина.
        /// </summary>
        public uint Width;
        /// <summary>
        /// Высота.
        /// </summary>
        public uint Height;
        /// <summary>
        /// Идентификатор входа.
        /// </summary>
        public int ID;
        /// <summary>
        /// Идентификатор входа, из под которого можно получить информацию о статусе.
        /// </summary>
        public int OrderID;
        /// <summary>
        /// Наличие входа.
        /// </summary>
        public bool Available;

        /// <summary>
        /// Сравнение на эквивалентность с другим объектом.
        /// </summary>
        /// <param name="obj">Другой объект.</param>
        public override bool Equals(object obj)
        {
            // OrderID is not compared, so inputs that differ only in OrderID are equal.
            // GetHashCode is not overridden to match.
            if(obj is Input)
            {
                Input inpObj = (Input)obj;
                return inpObj.Width == Width && inpObj.Height == Height && inpObj.Available == Available && inpObj.ID == ID;   
            }
            // For a non-Input object this falls back to reference equality, which is always false.
            return base.Equals(obj);
        }
    }
}
