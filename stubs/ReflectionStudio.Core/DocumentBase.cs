// Stand-in for the host shell's document base class (ReflectionStudio.Core): a plain UserControl
// that the shell sets up through SetUp before it shows the document.
using System.Collections.Generic;
using System.Windows.Controls;

namespace ReflectionStudio.Components.UserControls
{
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}
