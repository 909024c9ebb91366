namespace Maintenance
{
    using BELLERO.Common;

}
