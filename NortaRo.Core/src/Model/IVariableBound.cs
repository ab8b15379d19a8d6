/*
 * Marks an object tied to one variable through its settable name.
 */
namespace NortaRo.Core.Model;

public interface IVariableBound
{
    string VariableName { get; set; }
}
