using System.Collections.Generic;
using Newtonsoft.Json.Serialization;

namespace CoreApi
{
    /// <summary>
    /// Writes and reads the members of the message and model classes under their Portuguese names.
    /// A member with no entry keeps its own name.
    /// </summary>
    public class PortugueseContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// One shared instance lets Newtonsoft reuse the contracts it caches for each resolver.
        /// </summary>
        public static readonly PortugueseContractResolver Instance = new PortugueseContractResolver();

        /// <summary>
        /// Keys are C# member names, matched case-sensitively. One entry renames that member in
        /// every class, so Suppliers is fornecedores everywhere.
        /// </summary>
        private static readonly Dictionary<string, string> PortugueseNames = new Dictionary<string, string>
        {
            { "Request", "requisicao" },
            { "Response", "resposta" },
            { "Success", "sucesso" },
            { "PageNum", "numeroPagina" },
            { "HasMore", "temMais" },
            { "Properties", "propriedades" },
            { "Slaughterhouses", "frigorificos" },
            { "Suppliers", "fornecedores" },
            { "CarNumber", "numeroCar" },
            { "Embargo", "embargo" },
            { "Embargos", "embargos" },
            { "Type", "tipo" },
            { "Sif", "sif" },
            { "Version", "versao" },
            { "LastUpdate", "ultimaAtualizacao" }
        };

        protected override string ResolvePropertyName(string propertyName)
        {
            return PortugueseNames.TryGetValue(propertyName, out var name) ? name : propertyName;
        }
    }
}
