// Empty on purpose: the packet handlers import this namespace but use nothing from it.
namespace Networkshared.Extensions { }
