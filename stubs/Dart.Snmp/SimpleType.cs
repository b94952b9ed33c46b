/*
 * Stand-in for PowerSNMP's (Dart.Snmp) markers for an object or instance an agent does not hold.
 */
namespace Dart.Snmp.SimpleType;

public class NoSuchObject
{
}

public class NoSuchInstance
{
}
