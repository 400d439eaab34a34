/*
 * Contract for export protocols: save one, read all as a list or one by its numeric id, and delete
 * old ones in bulk.
 */
using ZalnoRen.Domain;
using System.Collections.Generic;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    public interface IRepositoryExportProtocol
    {
        bool SaveExportProtocol(ExportProtocol protocol);
        List<ExportProtocol> GetAllExportProtocols();
        ExportProtocol GetExportProtocolWithId(int protocolId);
        bool DeleteOldExportProtocols();
    }
}
