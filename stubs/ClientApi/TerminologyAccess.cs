// Stand-in for the MultiTerm host's termbase engine API: termbases are MultiTerm XML files (mtf /
// conceptGrp / languageGrp / termGrp), the local repository is the folder that GARLETOR_TERMBASES
// names (by default the user's GARLETOR/GARLETOR MultiTerm/Termbases folder) and a server repository
// is a folder named by a file URI.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Garletor.MultiTerm.Client.Api
{
    /// <summary>
    /// The termbases a client can reach: the local repository and the server repositories it has
    /// opened.
    /// </summary>
    public class TerminologyAccess
    {
        private readonly List<ServerRepository> _ServerRepositories = new List<ServerRepository>();

        public TerminologyAccess()
        {
            var folder = Environment.GetEnvironmentVariable("GARLETOR_TERMBASES");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GARLETOR", "GARLETOR MultiTerm", "Termbases");
            LocalRepository = new LocalRepository(folder);
        }

        public LocalRepository LocalRepository { get; }

        public ReadOnlyCollection<ServerRepository> ServerRepositories => _ServerRepositories.AsReadOnly();

        /// <summary>
        /// The server repository at the location, opened on first use.
        /// </summary>
        public ServerRepository GetServerRepository(Uri location)
        {
            var repository = _ServerRepositories.FirstOrDefault(r => r.Location == location);
            if (repository == null)
            {
                repository = new ServerRepository(location);
                _ServerRepositories.Add(repository);
            }
            return repository;
        }

        /// <summary>
        /// The connected termbases: the local repository's, then each server's.
        /// </summary>
        public ReadOnlyCollection<Termbase> ConnectedTermbases =>
            LocalRepository.GenericTermbases.Concat(_ServerRepositories.SelectMany(r => r.Termbases)).Where(t => t.IsConnected).ToList().AsReadOnly();
    }

    /// <summary>
    /// The termbases on this computer.
    /// </summary>
    public class LocalRepository
    {
        internal LocalRepository(string folder)
        {
            GenericTermbases = Termbase.ReadFolder(folder);
        }

        public ReadOnlyCollection<Termbase> GenericTermbases { get; }
    }

    /// <summary>
    /// The termbases of a server.
    /// </summary>
    public class ServerRepository
    {
        internal ServerRepository(Uri location)
        {
            Location = location;
            Termbases = Termbase.ReadFolder(location.IsFile ? location.LocalPath : null);
        }

        public Uri Location { get; }

        public ReadOnlyCollection<Termbase> Termbases { get; }

        public ReadOnlyCollection<Termbase> ConnectedTermbases => Termbases.Where(t => t.IsConnected).ToList().AsReadOnly();
    }
}
