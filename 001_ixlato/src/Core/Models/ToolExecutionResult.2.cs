namespace _ixlato.Core.Models
{
}
