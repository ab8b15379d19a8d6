// Namespaces that files of this part import but that hold no types of their own.
namespace NortaRo.Core.Resources
{
}

namespace NortaRo.Core.Model.Resources
{
}

namespace NortaRo.Core.Model.Interactions
{
}

namespace NortaRo.Core.Model.Operations
{
}

namespace NortaRo.Core.Scoring
{
}

namespace NortaRo.Core.ContentModel
{
}

namespace NortaRo.Core.Diagnostics
{
}

namespace NortaRo.Core.Import.Vilt
{
}
