using Prism.Mvvm;

namespace PrisaNex.Model
{
    /// <summary>
    /// Base of the models that notify changes; CreatedBy is the id of the user the record belongs to.
    /// </summary>
    public class BaseModel : BindableBase
    {
        public int CreatedBy { get; set; }
    }
}
