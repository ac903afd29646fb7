/*
 * Pairs an organization's Etsi value with its Name.
 */
namespace velsaRa.Domain.Tokens.Eid;

public sealed record TokenOrganization(string Etsi, string Name);
