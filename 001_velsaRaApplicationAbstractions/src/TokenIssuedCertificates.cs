/*
 * Groups a token's issued authentication and signing certificates with a certificate chain and an
 * optional organisation.
 */
namespace velsaRa.Application.Abstractions;

using velsaRa.Domain.Tokens.Eid;

public sealed record TokenIssuedCertificates(
    TokenIssuedCertificate Auth, TokenIssuedCertificate Sign,
    IReadOnlyList<byte[]> Chain, TokenOrganization? Organization);
