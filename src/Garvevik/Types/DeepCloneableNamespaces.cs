// The models import the namespaces that IDeepCloneable once lived in. The global alias in
// src/SV2/Types/IDeepCloneable.cs resolves the name; these declarations keep the imports
// valid (SV2.Types.Utilities also comes with the shared model's Utilities folder).
namespace Garvevik.SV2Client.Lib
{
}

namespace SV2.Types.Utilities
{
}
