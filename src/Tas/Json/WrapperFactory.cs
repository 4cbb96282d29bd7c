/*
 * Parameterless delegate that supplies an IJsonWrapper object to whoever invokes it.
 */
namespace Tas.Json
{
    public delegate IJsonWrapper WrapperFactory();
}
