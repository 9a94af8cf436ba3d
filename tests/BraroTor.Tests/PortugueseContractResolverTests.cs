/*
 * Serializes a two-level V21 property response with PortugueseContractResolver, compares the text
 * with a fixed string, and then reads it back with the same settings. The fixed string pins both
 * the Portuguese names and the member order. Changing an entry in the resolver's table, or a model
 * member, therefore makes this test fail.
 */
using System.Collections.Generic;
using CoreApi;
using CoreApi.Message;
using CoreApi.Model;
using Newtonsoft.Json;
using Xunit;

namespace BraroTor.Tests
{
    public class PortugueseContractResolverTests
    {
        [Fact]
        public void PropertyResponseRoundTripsUnderPortugueseNames()
        {
            var response = new BaseResponse<PropertyRequest, PropertyResponse<DirectPropertyV21>>
            {
                Request = new PropertyRequest(),
                Success = true,
                Response = new PropertyResponse<DirectPropertyV21>
                {
                    PageNum = 2,
                    HasMore = true,
                    Properties = new List<DirectPropertyV21>
                    {
                        new DirectPropertyV21
                        {
                            CarNumber = "MT-1",
                            Embargo = "Sim",
                            Embargos = new List<EmbargoDetail> { new EmbargoDetail { Type = "List" } },
                            Suppliers = new List<DirectPropertyV2>
                            {
                                new DirectPropertyV2 { CarNumber = "MT-2", Embargo = "Não", Embargos = new List<EmbargoDetail>() }
                            }
                        }
                    }
                }
            };
            var settings = new JsonSerializerSettings { ContractResolver = PortugueseContractResolver.Instance };

            var json = JsonConvert.SerializeObject(response, settings);

            // PropertyRequest has no members and appears as {}, and the empty Embargos list
            // appears as [] rather than null. Each object in the expected text lists its own
            // class's members before inherited ones, so fornecedores and embargos come before
            // numeroCar.
            Assert.Equal("{\"requisicao\":{},\"resposta\":{\"numeroPagina\":2,\"temMais\":true,\"propriedades\":[{\"fornecedores\":[{\"embargos\":[],\"numeroCar\":\"MT-2\",\"embargo\":\"Não\"}],\"embargos\":[{\"tipo\":\"List\"}],\"numeroCar\":\"MT-1\",\"embargo\":\"Sim\"}]},\"sucesso\":true}", json);
            var read = JsonConvert.DeserializeObject<BaseResponse<PropertyRequest, PropertyResponse<DirectPropertyV21>>>(json, settings);
            // Both objects are written again with default English names, so any member lost while
            // reading the Portuguese names shows up as a difference.
            Assert.Equal(JsonConvert.SerializeObject(response), JsonConvert.SerializeObject(read));
        }
    }
}
