/*
 * Names the four states of a load: not started, running, finished, failed.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Presentation.Services
{
    public enum ExtrasLoad { NotLoaded, Loading, Loaded, Failed }
}
