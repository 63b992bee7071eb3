// The configuration file screens import this namespace but use none of its members.
namespace PelranorJSON
{
}
