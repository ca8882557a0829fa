using System.Collections.Concurrent;
using System.Threading.Channels;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;
